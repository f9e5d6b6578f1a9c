// Stand-in for UnityEngine.UI.LayoutRebuilder: Unity queues the layout for rebuilding; this
// stand-in keeps no layout, so there is nothing to queue.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
