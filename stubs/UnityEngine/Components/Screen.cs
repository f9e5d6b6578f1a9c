// Stand-in for UnityEngine.Screen: the size of the game window in pixels. There is no window; the
// size is 1920 x 1080.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }
}
