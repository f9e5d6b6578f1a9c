// Stand-in for UnityEngine.QualitySettings: the chosen quality level (5, the top of Unity's
// default six levels).
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int level = 5;

        public static int GetQualityLevel() { return level; }
    }
}
