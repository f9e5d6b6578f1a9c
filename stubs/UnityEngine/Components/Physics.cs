// Stand-in for UnityEngine.Physics, Ray and RaycastHit. There is no physics world: every query
// (Raycast, RaycastAll, SphereCastAll, SphereCastNonAlloc, OverlapSphere) finds nothing. Which
// colliders and layers are set to ignore each other is kept as state.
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
        public Collider collider { get; }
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
            return false;
        }

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return new RaycastHit[0]; }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance) { return new RaycastHit[0]; }
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance) { return 0; }

        public static Collider[] OverlapSphere(Vector3 position, float radius) { return new Collider[0]; }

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
