// Stand-in for UnityEngine.QualitySettings: the chosen quality level, kept as state (5, the top
// of Unity's default six levels, unless set).
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int level = 5;

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
    }
}
