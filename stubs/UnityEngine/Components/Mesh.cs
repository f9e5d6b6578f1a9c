// Stand-in for UnityEngine.Mesh and MeshFilter: a mesh asset reduced to its bounds, and the
// component that holds one. No geometry is kept; nothing is drawn.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }

        /// <summary>Unity hands out a mesh of this filter's own; here the shared one (nothing edits it), made if there is none.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh { name = "" };
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }
}
