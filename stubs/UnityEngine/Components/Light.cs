// Stand-in for UnityEngine.Light, LightType and LightRenderMode: a light's settings, kept as state;
// nothing is lit.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

    public sealed class Light : Behaviour
    {
        [field: SerializeField] public LightType type { get; set; } = LightType.Point;
        [field: SerializeField] public float intensity { get; set; } = 1f;
        [field: SerializeField] public float range { get; set; } = 10f;
        [field: SerializeField] public LightRenderMode renderMode { get; set; }
        [field: SerializeField] public int cullingMask { get; set; } = -1;
    }
}
