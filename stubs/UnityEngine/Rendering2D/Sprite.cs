// Stand-in for UnityEngine.Sprite: an image asset that UI Images show; it holds no pixels.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }
}
