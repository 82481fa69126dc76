using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// Scenes are not written: when the game loads a scene by name, these builders create that scene's root
// objects, with blank placeholders for art and widgets, and set their serialized fields as the editor would.
public static class Scenes
{
    public const string Disclaimer = "Disclaimer";
    public const string Menu = "Menu";
    public const string World = "World";

    static readonly Assembly Game = typeof(GameInitialization).Assembly;
    static readonly string[] MenuRoots = { "Mainframe", "InputManager", "RM", "MenuCharacterModelDisplay", "MenuNetworkControl" };
    static readonly string[] WorldRoots = { "Global", "WorldScene", "PlayerCharacter", "GlobalData", "RM", "InputManager" };

    // A scene whose root classes are not all in the build yet is not registered, so loading it reports
    // that it is not available.
    public static void Register()
    {
        EngineHost.RegisterScene(Disclaimer, 0, BuildDisclaimer);
        if (MenuRoots.All(n => Game.GetType(n) != null))
        {
            EngineHost.RegisterScene(Menu, 1, BuildMenu);
        }
        if (WorldRoots.All(n => Game.GetType(n) != null))
        {
            EngineHost.RegisterScene(World, 2, BuildWorld);
        }
    }

    public static Component Root(string className)
    {
        return new GameObject(className).AddComponent(Game.GetType(className));
    }

    static void BuildMenu()
    {
        var mainframe = Root("Mainframe");
        EngineHost.SetField(mainframe, "worldSceneName", World);
        Placeholders.Fill(mainframe, 3, false, "SaveManager", "NetworkRunnerCallbackManager", "NetworkManager", "GlobalNetworkingHelper", "SaveGlobalData");
        BuildShared();
        var display = Root("MenuCharacterModelDisplay");
        EngineHost.SetField(display, "cam", new GameObject("Main Camera").AddComponent<Camera>().transform);
        EngineHost.SetField(display, "femaleDummy", Dummy("Female").transform);
        EngineHost.SetField(display, "maleDummy", Dummy("Male").transform);
        var locator = new GameObject("characterLocator");
        locator.transform.SetParent(display.transform, false);
        locator.AddComponent<UnityStandardAssets.Utility.SimpleMouseRotator>();
        EngineHost.SetField(display, "characterLocator", locator.transform);
        Placeholders.Fill(display);
        Placeholders.Fill(Root("MenuNetworkControl"), 3, false, "Matchmaking");
    }

    // A scene load holds Awake back until its builder has set the fields.
    public static T Root<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    public static T Child<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    public static GameObject Child(Component parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // Both scenes hold their own resource manager and input.
    static void BuildShared()
    {
        var rm = Root("RM");
        EngineHost.SetField(rm, "hairColors", new[] { Color.black, new Color(0.45f, 0.3f, 0.2f), Color.yellow });
        Placeholders.Fill(rm, assets: true);
        Placeholders.Fill(Root("InputManager"));
    }

    // The world: the game's root objects, the local player's rig, the sea and the camera.
    static void BuildWorld()
    {
        BuildShared();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        var ocean = new GameObject("Ocean").AddComponent<Crest.OceanRenderer>();

        var player = Root("PlayerCharacter");
        player.gameObject.AddComponent<FPSPlayer>();
        player.gameObject.AddComponent<FPSRigidBodyWalker>();
        player.gameObject.AddComponent(Game.GetType("PlayerWeapons"));
        Placeholders.Fill(player, 2, false, "Storage", "PlayerSkill");

        var globalData = EngineHost.CreatePrefab("GlobalData", typeof(Fusion.NetworkObject), Game.GetType("GlobalData"));
        var globalDataComponent = Placeholders.Fill(globalData.GetComponent(Game.GetType("GlobalData")), 1, true);
        EngineHost.SetField(globalDataComponent, "FemaleDummyPrefab", Dummy("Female").GetComponent<Fusion.NetworkObject>());
        EngineHost.SetField(globalDataComponent, "MaleDummyPrefab", Dummy("Male").GetComponent<Fusion.NetworkObject>());

        var global = Root("Global");
        EngineHost.SetField(global, "player", player);
        EngineHost.SetField(global, "globalDataPrefab", globalDataComponent);
        Placeholders.Fill(global, 3, false, "PlayerSaveDataManager", "AutoSaveManager", "EventChannelManager", "QuestItemManager",
            "InGameTextChatSystem", "VoiceChatManager", "BulletHandler");

        var world = Root("WorldScene");
        EngineHost.SetField(world, "oceanRenderer", ocean);
        EngineHost.SetField(world, "oceanObject", ocean.gameObject);
        Placeholders.Fill(world);
    }

    // The player's networked body, as the dummy prefabs hold it.
    public static Component Dummy(string name)
    {
        var prefab = EngineHost.CreatePrefab(name, typeof(Fusion.NetworkObject), typeof(Fusion.NetworkTransform), typeof(Animator), Game.GetType("PlayerDummy"));
        return Placeholders.Fill(prefab.GetComponent(Game.GetType("PlayerDummy")), 2, true);
    }

    static void BuildDisclaimer()
    {
        var ui = Root<UIDisclaimer>("UIDisclaimer");
        EngineHost.SetField(ui, "btnContinue", Child<Button>(ui, "btnContinue"));
        EngineHost.SetField(ui, "loadingHint", Child(ui, "loadingHint"));
    }
}
