// Stand-in for UnityEngine.Input: key and mouse state that the host or a test sets; a change
// takes effect at the start of the next frame, so GetKeyDown/GetKeyUp hold for exactly one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, bool> pending = new Dictionary<KeyCode, bool>();
        static readonly HashSet<KeyCode> tapped = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        /// <summary>Holds the key down from the next frame on.</summary>
        public static void Hold(KeyCode key) { pending[key] = true; }
        /// <summary>Lets the key go at the next frame; one whose Hold is still to come is down for that frame, as with Press.</summary>
        public static void Release(KeyCode key)
        {
            if (pending.ContainsKey(key) && pending[key]) tapped.Add(key);
            else pending[key] = false;
        }
        /// <summary>Down for the next frame, up again the frame after.</summary>
        public static void Press(KeyCode key) { pending[key] = true; tapped.Add(key); }

        /// <summary>The keyboard keys that went down this frame (the key events OnGUI sees).</summary>
        internal static IEnumerable<KeyCode> KeysDown { get { return new List<KeyCode>(down).FindAll(k => k < KeyCode.Mouse0); } }

        internal static void Restart()
        {
            held.Clear(); down.Clear(); up.Clear(); pending.Clear(); tapped.Clear();
            mousePosition = Vector3.zero;
        }

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            foreach (var key in new List<KeyCode>(held))
                if (tapped.Contains(key) && !pending.ContainsKey(key))
                {
                    held.Remove(key);
                    up.Add(key);
                    tapped.Remove(key);
                }
            foreach (var change in pending)
            {
                if (change.Value && held.Add(change.Key)) down.Add(change.Key);
                if (!change.Value && held.Remove(change.Key)) up.Add(change.Key);
            }
            pending.Clear();
        }
    }
}
