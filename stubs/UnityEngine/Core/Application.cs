// Stand-in for UnityEngine.Application (Unity engine): paths, version, language and quit request from the host. Not the real engine.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static SystemLanguage? s_language;

        /// <summary>
        /// This always gives "1.0.0", unlike Unity, which gives the version set in the player
        /// settings.
        /// </summary>
        public static string version => "1.0.0";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static SystemLanguage systemLanguage
        {
            get
            {
                if (s_language.HasValue) return s_language.Value;
                var env = Environment.GetEnvironmentVariable("GAME_SYSTEM_LANGUAGE");
                return !string.IsNullOrEmpty(env) && Enum.TryParse(env, true, out SystemLanguage l) ? l : SystemLanguage.English;
            }
            set => s_language = value;
        }

        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static void Quit()
        {
            EngineHost.QuitRequested = true;
            Debug.Log("Application.Quit");
        }
        /// <summary>
        /// This only logs the address, unlike Unity, which opens it with the system's handler, such
        /// as a browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void Reset()
        {
            s_language = null; targetFrameRate = -1; runInBackground = true;
        }
    }
}
