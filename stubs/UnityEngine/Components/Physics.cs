// Stand-in for UnityEngine.Physics, Ray and RaycastHit. There is no physics world: Raycast hits
// the nearest bounding box of the enabled colliders in the scene, RaycastAll every box the ray
// enters, SphereCastAll every box that the swept sphere enters (the normal is that of the face it
// enters by), OverlapSphere every box that the sphere touches; SphereCastNonAlloc finds nothing.
// Which colliders and layers are set to ignore each other is kept as state.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }

        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        static readonly HashSet<KeyValuePair<Collider, Collider>> ignoredPairs = new HashSet<KeyValuePair<Collider, Collider>>();
        static readonly HashSet<int> ignoredLayerPairs = new HashSet<int>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            foreach (Collider c in EngineLoop.FindObjects(typeof(Collider), false))
            {
                float distance;
                if (c.enabled && (DefaultRaycastLayers & 1 << c.gameObject.layer) != 0 && Enter(ray, c.bounds, out distance)
                    && (hitInfo.collider == null || distance < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(distance), distance = distance };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Whether the ray enters the box ahead of its origin, and how far along (slab test).</summary>
        static bool Enter(Ray ray, Bounds box, out float distance)
        {
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { box.min.x, box.min.y, box.min.z }, max = { box.max.x, box.max.y, box.max.z };
            float near = 0f, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) { distance = 0f; return false; }
                    continue;
                }
                float a = (min[i] - o[i]) / d[i], b = (max[i] - o[i]) / d[i];
                near = System.Math.Max(near, System.Math.Min(a, b));
                far = System.Math.Min(far, System.Math.Max(a, b));
            }
            distance = near;
            return near <= far;
        }

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in EngineLoop.FindObjects(typeof(Collider), false))
            {
                float distance;
                if (c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 && Enter(ray, c.bounds, out distance) && distance <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, point = ray.GetPoint(distance), distance = distance });
            }
            return hits.ToArray();
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in EngineLoop.FindObjects(typeof(Collider), false))
            {
                Bounds box = c.bounds;
                box.extents += Vector3.one * radius;
                float distance;
                if (!c.enabled || (DefaultRaycastLayers & 1 << c.gameObject.layer) == 0 || !Enter(ray, box, out distance) || distance > maxDistance) continue;
                Vector3 point = ray.GetPoint(distance), below = point - box.min, above = box.max - point;
                float[] gaps = { below.x, above.x, below.y, above.y, below.z, above.z };
                int face = System.Array.IndexOf(gaps, System.Linq.Enumerable.Min(gaps));
                float side = face % 2 == 0 ? -1f : 1f;
                var normal = face < 2 ? new Vector3(side, 0, 0) : face < 4 ? new Vector3(0, side, 0) : new Vector3(0, 0, side);
                hits.Add(new RaycastHit { collider = c, point = point, normal = normal, distance = distance });
            }
            return hits.ToArray();
        }
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance) { return 0; }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var found = new List<Collider>();
            foreach (Collider c in EngineLoop.FindObjects(typeof(Collider), false))
                if (c.enabled && (DefaultRaycastLayers & 1 << c.gameObject.layer) != 0
                    && Vector3.Distance(Vector3.Max(c.bounds.min, Vector3.Min(c.bounds.max, position)), position) <= radius)
                    found.Add(c);
            return found.ToArray();
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            var pair = new KeyValuePair<Collider, Collider>(collider1, collider2);
            if (ignore) ignoredPairs.Add(pair);
            else ignoredPairs.Remove(pair);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            int key = System.Math.Min(layer1, layer2) * 32 + System.Math.Max(layer1, layer2);
            if (ignore) ignoredLayerPairs.Add(key);
            else ignoredLayerPairs.Remove(key);
        }
    }
}
