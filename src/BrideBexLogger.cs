/*
 * Provides extension methods that let any Unity object log tagged messages, plus string helpers
 * that wrap text in Unity rich-text color tags. Each log method is marked Conditional on
 * ENABLE_LOGS, so unless that symbol is defined the compiler drops every call, including
 * evaluation of its arguments. When it is defined, each method hands a Unity log function, a
 * colored prefix and the context object to DoLog.
 */
using System;
using System.Diagnostics;
using Object = UnityEngine.Object;

public static class BrideBexLogger
{
    [Conditional("ENABLE_LOGS")]
    private static void DoLog(Action<string, Object> logFunction, string prefix, Object myObj, params object[] msg)
    {
        
    }
    [Conditional("ENABLE_LOGS")]
    public static void Log(this Object myObj, params object[] msg)
    {
        DoLog(UnityEngine.Debug.Log, "", myObj, msg);
    }
    [Conditional("ENABLE_LOGS")]
    public static void LogError(this Object myObj, params object[] msg)
    {
        // Color turns the prefix into "<color=red><!></color>"; the warning and success methods
        // build "<?>" in yellow and "<$>" in green the same way.
        DoLog(UnityEngine.Debug.LogError, $"<!>".Color("red"), myObj, msg);
    }
    [Conditional("ENABLE_LOGS")]
    public static void LogWarning(this Object myObj, params object[] msg)
    {
        DoLog(UnityEngine.Debug.LogWarning, $"<?>".Color("yellow"), myObj, msg);
    }
    
    [Conditional("ENABLE_LOGS")]
    public static void LogSuccess(this Object myObj, params object[] msg)
    {
        DoLog(UnityEngine.Debug.Log, $"<$>".Color("green"), myObj, msg);
    }
}

public static class StringColorExtensions
{
    public static string Color(this string str, string color)
    {
        // Example: "Hi".Color("red") gives "<color=red>Hi</color>"; the fixed-color helpers below
        // inline the same pattern.
        return $"<color={color}>{str}</color>";
    }
    public static string ColorRed(this string str)
    {
        return $"<color=red>{str}</color>";
    }
    
    public static string ColorBlue(this string str)
    {
        return $"<color=blue>{str}</color>";
    }
    public static string ColorGreen(this string str)
    {
        return $"<color=green>{str}</color>";
    }
    
    public static string ColorYellow(this string str)
    {
        return $"<color=yellow>{str}</color>";
    }
}
