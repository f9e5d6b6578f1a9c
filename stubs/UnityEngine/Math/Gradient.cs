// Stand-in for UnityEngine's Gradient: its colour and alpha keys (white and opaque at both ends
// when new, as in Unity).
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] colorKeyArray = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] alphaKeyArray = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        // Like Unity, the getters hand out copies.
        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])colorKeyArray.Clone(); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])alphaKeyArray.Clone(); } }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            colorKeyArray = (GradientColorKey[])colorKeys.Clone();
            alphaKeyArray = (GradientAlphaKey[])alphaKeys.Clone();
        }
    }
}
