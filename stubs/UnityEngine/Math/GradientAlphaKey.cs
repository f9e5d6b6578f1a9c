// Stand-in for UnityEngine's GradientAlphaKey: an alpha at a time (0..1) along a Gradient.
namespace UnityEngine
{
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }
}
