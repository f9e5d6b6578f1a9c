// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIStyleState, Event,
// EventType), which scripts call from OnGUI. Nothing is drawn and the player clicks nothing here:
// labels and spaces draw nothing, GUILayout.Button is never pressed. Event.current is the event
// being handled; whoever sends OnGUI sets it, as Unity does.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public sealed class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class GUILayout
    {
        public static void Label(string text) { }
        public static void Space(float pixels) { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static bool Button(string text) { return false; }
    }
}
