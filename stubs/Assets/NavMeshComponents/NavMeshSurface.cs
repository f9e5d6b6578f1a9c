// Stand-in for the NavMesh components package's NavMeshSurface: a surface whose navigation mesh
// is built on request. Nothing is baked here (the engine stand-in's navigation finds nothing);
// the surface only counts its builds.
namespace UnityEngine.AI
{
    public class NavMeshSurface : MonoBehaviour
    {
        int builds;

        public void BuildNavMesh()
        {
            builds++;
        }
    }
}
