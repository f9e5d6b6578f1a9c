// Stand-in for the NavMesh portal asset's PortalManager. GetPath gives waypoints in pairs: the
// agent warps to each even entry and walks to the odd one after it. No portals exist here, so the
// path is a single pair: start where the agent is, walk to the destination.
using UnityEngine;

namespace NavMeshExtension
{
    public static class PortalManager
    {
        public static Vector3[] GetPath(Vector3 start, Vector3 destination)
        {
            return new[] { start, destination };
        }
    }
}
