// Stand-in for UnityEngine.Debug (Unity engine): writes to EngineHost.Log (warnings/errors prefixed) and keeps recent lines. Not the real engine.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        static string Str(object o) => o == null ? "Null" : o is Object u && !u ? "null" : o.ToString();

        public static void Log(object message) => EngineHost.AddLog(Str(message));
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => EngineHost.AddLog("Warning: " + Str(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => EngineHost.AddLog("Error: " + Str(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => LogException(exception, null);
        // The trace leaves out the reflection frames of the stand-in's message dispatch.
        public static void LogException(Exception exception, Object context)
        {
            var frames = (exception.StackTrace ?? "").Split('\n').Select(l => l.TrimEnd('\r'))
                .Where(l => l.Length > 0 && !l.Contains(" System.Reflection.") && !l.Contains(" UnityEngine.Lifecycle.") && !l.Contains(" UnityEngine.EngineHost."));
            EngineHost.AddLog("Exception: " + exception.GetType().Name + ": " + exception.Message + string.Concat(frames.Select(f => "\n" + f)));
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
