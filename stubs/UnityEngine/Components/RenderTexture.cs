// Stand-in for UnityEngine.RenderTexture: a texture a camera would draw into. It keeps its size
// and which one is active; no pixels are ever drawn.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }
}
