// Stand-in for UnityEngine.Plane: a plane in 3D (normal and distance from the origin) and where a
// ray meets it. Plain geometry.
namespace UnityEngine
{
    public struct Plane
    {
        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            normal = Vector3.Cross(b - a, c - a).normalized;
            distance = -Vector3.Dot(normal, a);
        }

        public Vector3 normal { get; set; }
        public float distance { get; set; }

        /// <summary>True when the ray meets the plane in front of its origin; enter is the distance along the ray.</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            float toPlane = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }
}
