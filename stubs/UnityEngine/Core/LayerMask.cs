// Stand-in for UnityEngine.LayerMask: layer names from the project's layer table
// (EngineLoop.LayerNames), -1 for a name the table lacks, as in Unity.
namespace UnityEngine
{
    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < EngineLoop.LayerNames.Length; i++)
                if (EngineLoop.LayerNames[i] == layerName) return i;
            return -1;
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? EngineLoop.LayerNames[layer] ?? "" : "";
        }
    }
}
