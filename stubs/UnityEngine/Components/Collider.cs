// Stand-in for UnityEngine.Collider and its shapes (BoxCollider, SphereCollider, CapsuleCollider,
// MeshCollider) and for Collision: shapes kept as state. Bounds are the world box of the shape (a
// point at the object's position for shapes without a size); Physics tells the scripts of two
// objects whose boxes overlap (see there).
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [field: SerializeField] public bool isTrigger { get; set; }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public sealed class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds { get { return Renderer.WorldBounds(transform, center, size); } }
    }

    public sealed class SphereCollider : Collider { }

    public sealed class CapsuleCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;

        public override Bounds bounds
        {
            get { return Renderer.WorldBounds(transform, center, new Vector3(radius * 2f, System.Math.Max(height, radius * 2f), radius * 2f)); }
        }
    }

    public sealed class MeshCollider : Collider
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
        [field: SerializeField] public bool convex { get; set; }

        public override Bounds bounds
        {
            get { return sharedMesh == null ? base.bounds : Renderer.WorldBounds(transform, sharedMesh.bounds.center, sharedMesh.bounds.size); }
        }
    }

    /// <summary>What OnCollisionEnter is given: the other collider.</summary>
    public class Collision
    {
        internal Collision(Collider collider) { this.collider = collider; }

        public Collider collider { get; }
        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
    }
}
