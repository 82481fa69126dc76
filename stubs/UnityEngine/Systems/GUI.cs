// Stand-in for UnityEngine.GUI (Unity engine, immediate-mode GUI): draws nothing. Not the real engine.
namespace UnityEngine
{
    public static class GUI
    {
        public static void Label(Rect position, string text) { }
    }
}
