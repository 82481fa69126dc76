/// <summary>
/// Session property keys are the enum names, so host and clients agree as long as they share the
/// build.
/// </summary>
public static class SessionPropertyKeyHelper
{
    public static string GetKey(SessionPropertyKey sessionPropertyKey)
    {
        return sessionPropertyKey.ToString();
    }
}
