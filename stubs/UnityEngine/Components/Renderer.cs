// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer,
// LineRenderer, TrailRenderer): state only, nothing is drawn. They keep their materials, with
// Unity's rule that Renderer.material hands this renderer a copy of its own, so changing it
// leaves other renderers of the same material alone. Bounds are the world box of the mesh's
// bounds (a point at the object's position for renderers without a mesh).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        readonly List<Material> ownMaterials = new List<Material>();

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                return OwnMaterial(0);
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) OwnMaterial(i);
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        Material OwnMaterial(int index)
        {
            var current = m_Materials[index];
            if (current == null || !ownMaterials.Contains(current))
            {
                current = current == null ? new Material() : new Material(current) { name = current.name + " (Instance)" };
                m_Materials[index] = current;
                ownMaterials.Add(current);
            }
            return current;
        }

        internal virtual Mesh BoundsMesh { get { return null; } }

        public Bounds bounds
        {
            get
            {
                var mesh = BoundsMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return WorldBounds(transform, mesh.bounds.center, mesh.bounds.size);
            }
        }

        /// <summary>The world-space box around a local box of an object (its eight corners moved to the world).</summary>
        internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
        {
            var result = new Bounds(t.TransformPoint(center), Vector3.zero);
            Vector3 half = size * 0.5f;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                result.Encapsulate(t.TransformPoint(center + corner));
            }
            return result;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter == null ? null : filter.sharedMesh;
            }
        }
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }

        internal override Mesh BoundsMesh { get { return sharedMesh; } }
    }

    public sealed class LineRenderer : Renderer { }

    /// <summary>Setting autodestruct destroys the trail's object once its trail would have faded (m_Time seconds).</summary>
    public sealed class TrailRenderer : Renderer
    {
        [SerializeField] float m_Time = 5f;
        [SerializeField] bool m_Autodestruct;

        public bool autodestruct
        {
            get { return m_Autodestruct; }
            set
            {
                m_Autodestruct = value;
                if (value) Destroy(gameObject, m_Time);
            }
        }
    }
}
