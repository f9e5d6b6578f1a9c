// Stand-in for UnityEngine.Screen: the size of the game window in pixels. There is no window; the
// size is kept here (1920 x 1080 unless the host sets another).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
