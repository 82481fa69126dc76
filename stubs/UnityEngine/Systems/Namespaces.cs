// Stand-in for UnityEngine.Windows, UnityEngine.SocialPlatforms and UnityEngine.UIElements (Unity engine): src only imports these namespaces, so each holds one empty placeholder type. Not the real engine.
namespace UnityEngine.Windows
{
    public static class Crypto { }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform { }
}

namespace UnityEngine.UIElements
{
    public class VisualElement { }
}
