// Stand-in for UnityEngine.Physics, Ray and RaycastHit. There is no physics world: Raycast hits
// the nearest bounding box of the enabled colliders in the scene, RaycastAll every box the ray
// enters, SphereCastAll every box that the swept sphere enters (the normal is that of the face it
// enters by), OverlapSphere every box that the sphere touches; SphereCastNonAlloc finds nothing.
// Which colliders and layers are set to ignore each other is kept as state. Contacts: after each
// fixed step's FixedUpdate, the pairs of enabled colliders on active objects whose boxes overlap,
// where one of the two has a Rigidbody (on it or a parent) and the pair is not set to ignore each
// other, get OnTriggerEnter (either is a trigger) or OnCollisionEnter when they begin to overlap,
// OnTriggerStay while they keep on, OnTriggerExit when they part (not when one is disabled,
// deactivated or destroyed, as in Unity), on both objects' scripts. No forces, no resolution, no
// continuous detection.
using System.Collections.Generic;
using System.Linq;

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
        static HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

        /// <summary>Not a Unity API: the frame loop calls it after each fixed step's FixedUpdate.</summary>
        internal static void Contacts()
        {
            var colliders = EngineLoop.FindObjects(typeof(Collider), false).Cast<Collider>().Where(c => c.enabled).ToList();
            var bodied = new HashSet<Collider>(colliders.Where(c => c.GetComponentInParent<Rigidbody>() != null));
            var boxes = colliders.Select(c => c.bounds).ToList();
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Bounds x = boxes[i], y = boxes[j];
                    if ((bodied.Contains(a) || bodied.Contains(b)) && !Ignored(a, b)
                        && x.min.x <= y.max.x && y.min.x <= x.max.x && x.min.y <= y.max.y && y.min.y <= x.max.y && x.min.z <= y.max.z && y.min.z <= x.max.z)
                        now.Add(new KeyValuePair<Collider, Collider>(a, b));
                }
            foreach (var pair in now)
            {
                bool trigger = pair.Key.isTrigger || pair.Value.isTrigger;
                if (!touching.Contains(pair)) Tell(pair, trigger ? "OnTriggerEnter" : "OnCollisionEnter");
                else if (trigger) Tell(pair, "OnTriggerStay");
            }
            var live = new HashSet<Collider>(colliders);
            foreach (var pair in touching)
                if (!now.Contains(pair) && live.Contains(pair.Key) && live.Contains(pair.Value) && (pair.Key.isTrigger || pair.Value.isTrigger))
                    Tell(pair, "OnTriggerExit");
            touching = now;
        }

        static bool Ignored(Collider a, Collider b)
        {
            return ignoredPairs.Contains(new KeyValuePair<Collider, Collider>(a, b)) || ignoredPairs.Contains(new KeyValuePair<Collider, Collider>(b, a))
                || ignoredLayerPairs.Contains(LayerPair(a.gameObject.layer, b.gameObject.layer));
        }

        static void Tell(KeyValuePair<Collider, Collider> pair, string message)
        {
            bool collision = message == "OnCollisionEnter";
            pair.Key.gameObject.SendMessage(message, collision ? new Collision(pair.Value) : (object)pair.Value);
            pair.Value.gameObject.SendMessage(message, collision ? new Collision(pair.Key) : (object)pair.Key);
        }

        static int LayerPair(int layer1, int layer2) { return System.Math.Min(layer1, layer2) * 32 + System.Math.Max(layer1, layer2); }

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
            if (ignore) ignoredLayerPairs.Add(LayerPair(layer1, layer2));
            else ignoredLayerPairs.Remove(LayerPair(layer1, layer2));
        }
    }
}
