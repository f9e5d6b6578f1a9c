// Stand-in for UnityEngine.CanvasRenderer: the component that would draw a Graphic. It draws
// nothing here; it is there because Graphic requires it and the project holds references to it.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
    }
}
