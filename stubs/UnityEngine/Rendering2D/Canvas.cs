// Stand-in for UnityEngine.Canvas and RenderMode: the root of a UI, with how and through which
// camera it would be drawn. Nothing is drawn or laid out here.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;

        /// <summary>Unity brings every canvas's layout up to date here; this stand-in keeps none.</summary>
        public static void ForceUpdateCanvases() { }
    }
}
