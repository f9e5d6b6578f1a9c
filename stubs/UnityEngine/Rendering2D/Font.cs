// Stand-in for UnityEngine.Font: a named font asset, with no glyphs.
namespace UnityEngine
{
    public class Font : Object
    {
    }
}
