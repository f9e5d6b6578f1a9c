// Stand-in for UnityEngine.Texture and Texture2D: image assets with a size and no pixels.
// Nothing is rendered, so reading pixels from the screen and uploading them have nothing to do.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }
}
