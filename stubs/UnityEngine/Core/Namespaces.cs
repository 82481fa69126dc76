// Stand-in for UnityEngine.Assertions and UnityEngine.Diagnostics (Unity engine): src only imports these namespaces. Not the real engine.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}

namespace UnityEngine.Diagnostics
{
    public static class Utils { }
}
