// Stand-in for UnityEngine.LayerMask: layer names from the project's layer table
// (EngineLoop.LayerNames), -1 for a name the table lacks, as in Unity.
namespace UnityEngine
{
    public struct LayerMask
    {
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < EngineLoop.LayerNames.Length; i++)
                if (EngineLoop.LayerNames[i] == layerName) return i;
            return -1;
        }
    }
}
