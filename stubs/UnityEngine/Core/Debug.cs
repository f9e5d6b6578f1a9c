// Stand-in for UnityEngine.Debug: writes to the console (errors to standard error) and tells
// EngineLoop.Logged.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string text)
        {
            if (type == LogType.Log) Console.WriteLine(text);
            else Console.Error.WriteLine(type + ": " + text);
            EngineLoop.RaiseLogged(type, text);
        }

        public static void Log(object message) { Write(LogType.Log, message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Write(LogType.Warning, message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { Write(LogType.Error, message == null ? "Null" : message.ToString()); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }
    }
}
