// Stand-in for UnityEngine's Application: where data is kept, the game's version and the quit
// request. UNITY_PERSISTENT_DATA_PATH and UNITY_APP_VERSION set what the player would supply.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Set by Quit(); the host reads it and stops the frame loop.</summary>
        public static bool QuitRequested;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "persistent-data");
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("UNITY_APP_VERSION");
                return string.IsNullOrEmpty(v) ? "1.0" : v;
            }
        }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        public static void Quit() { QuitRequested = true; }
    }
}
