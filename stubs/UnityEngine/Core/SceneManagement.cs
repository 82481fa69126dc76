// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes built by host-registered builders. Not the real engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public string name;
        public int buildIndex;
    }

    public struct Scene
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData d) { m_data = d; }

        public string name => m_data?.name;
        public int buildIndex => m_data?.buildIndex ?? -1;
    }

    public static class SceneUtility
    {
        // Scenes are known by name; a path "Assets/.../Name.unity" stands for the scene "Name".
        public static int GetBuildIndexByScenePath(string scenePath)
        {
            var name = System.IO.Path.GetFileNameWithoutExtension(scenePath ?? "");
            return SceneManager.Registered.FirstOrDefault(r => r.name == name)?.buildIndex ?? -1;
        }
    }

    // Every load replaces the loaded scenes (Single mode): roots not marked DontDestroyOnLoad are destroyed first.
    public static class SceneManager
    {
        internal sealed class Registration { public string name; public int buildIndex; public Action builder; }

        internal static readonly List<Registration> Registered = new List<Registration>();
        static readonly List<(Registration reg, AsyncOperation op)> s_pending = new List<(Registration, AsyncOperation)>();
        static SceneData s_active, s_building, s_ddol;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static SceneData DontDestroyScene => s_ddol ??= new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
        internal static SceneData TargetSceneForNewObjects => s_building ?? Active;
        static SceneData Active => s_active ??= new SceneData { name = "Untitled", buildIndex = -1 };

        public static Scene GetActiveScene() => new Scene(Active);

        public static void LoadScene(int sceneBuildIndex) => Request(Registered.FirstOrDefault(r => r.buildIndex == sceneBuildIndex), "#" + sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Request(Registered.FirstOrDefault(r => r.name == sceneName), sceneName);

        // The load happens at the start of the next frame.
        static AsyncOperation Request(Registration reg, string what)
        {
            // Unity writes nothing to the log when a load is requested; this line adds output.
            Debug.Log("Loading scene " + (reg?.name ?? what));
            if (reg == null) { Debug.LogError($"Scene '{what}' is not available"); return null; }
            var op = new AsyncOperation { progress = 0.9f };
            s_pending.Add((reg, op));
            return op;
        }

        internal static void ProcessPending()
        {
            var list = s_pending.ToArray();
            s_pending.Clear();
            foreach (var (reg, op) in list) { Load(reg); op.Complete(); }
        }

        internal static void Load(Registration reg)
        {
            var prev = s_active;
            var data = new SceneData { name = reg.name, buildIndex = reg.buildIndex };
            // Objects made before the first load (no scene yet) end up in the first scene, as in the player.
            foreach (var go in World.GameObjects.ToArray())
                if (!go.m_destroyed && !go.m_isAsset && go.transform.parent == null && go.m_scene != s_ddol)
                {
                    if (go.m_scene.buildIndex == -1) go.m_scene = data; else Object.Destroy(go);
                }
            World.FlushDestroys();
            s_active = s_building = data;
            try { Lifecycle.Deferring(reg.builder); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_building = null; }
            activeSceneChanged?.Invoke(new Scene(prev), new Scene(data));
            sceneLoaded?.Invoke(new Scene(data), LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            Registered.Clear(); s_pending.Clear();
            s_active = s_building = s_ddol = null;
            sceneLoaded = null; activeSceneChanged = null;
        }
    }
}
