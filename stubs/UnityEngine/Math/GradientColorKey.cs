// Stand-in for UnityEngine's GradientColorKey: a colour at a time (0..1) along a Gradient.
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
}
