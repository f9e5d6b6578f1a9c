// Stand-in for UnityEngine.TextMesh: a component that would draw text in the 3D world. The
// project only holds references to it; it keeps nothing and draws nothing.
namespace UnityEngine
{
    public sealed class TextMesh : Component { }
}
