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
        // The runner prefab carries the voice client, as the game's runner prefab does.
        var helper = (Component)mainframe.GetType().GetProperty("GlobalNetworkingHelper").GetValue(mainframe);
        var runnerPrefab = (Component)helper.GetType().GetProperty("RunnerPrefab").GetValue(helper);
        var voice = runnerPrefab.gameObject.AddComponent<Photon.Voice.Fusion.FusionVoiceClient>();
        voice.PrimaryRecorder = runnerPrefab.gameObject.AddComponent<Photon.Voice.Unity.Recorder>();
        // Screens that the game opens itself are hidden in the scene.
        foreach (var screen in new[] { "uiCheat", "uiRunnerShutDown", "uiReconnect", "uiJoinServer", "uiSaveFileSelection", "uiWorldModification" })
        {
            ((Component)mainframe.GetType().GetField(screen, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mainframe)).gameObject.SetActive(false);
        }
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
        EngineHost.SetField(rm, "aud", rm.gameObject.AddComponent<AudioSource>());
        EngineHost.SetField(rm, "hairColors", new[] { Color.black, new Color(0.45f, 0.3f, 0.2f), Color.yellow });
        // RM's item fields hold the shipped items they name ("bottleOfFuel" is the item "Bottle Of Fuel").
        var items = Resources.LoadAll("Items", Game.GetType("Item"));
        foreach (var field in rm.GetType().GetFields().Where(f => f.FieldType == Game.GetType("Item")))
        {
            field.SetValue(rm, items.FirstOrDefault(i => string.Equals(i.name.Replace(" ", ""), field.Name, StringComparison.OrdinalIgnoreCase)));
        }
        Placeholders.Fill(rm, assets: true);
        // The wire prefab draws its line with its own line renderer.
        var wire = (Component)rm.GetType().GetField("WirePrefab").GetValue(rm);
        wire.gameObject.AddComponent<LineRenderer>().sharedMaterial = new Material((Shader)null);
        EngineHost.SetField(wire, "M_layerMask", (LayerMask)~0);
        var input = Root("InputManager");
        input.gameObject.AddComponent<UnityEngine.InputSystem.PlayerInput>();
        EngineHost.SetField(input, "keyActions", DefaultKeys.Split(", ").Select(KeyAction).ToArray());
        Placeholders.Fill(input);
    }

    // The default key bindings that the input manager holds in the scene.
    const string DefaultKeys = "MoveForward W, MoveBackward S, MoveLeft A, MoveRight D, Jump Space, Crouch LeftControl, Sprint LeftShift, "
        + "Fire Mouse0, Aim Mouse1, Reload R, SwitchFireMode V, Light L, Interact F, InteractSecondary C, QuickSlot1 Alpha1, QuickSlot2 Alpha2, "
        + "QuickSlot3 Alpha3, QuickSlot4 Alpha4, QuickSlot5 Alpha5, QuickSlot6 Alpha6, QuickSlot7 Alpha7, QuickSlot8 Alpha8, InventoryMenu Tab, "
        + "BuildingMenu B, QuestMenu J, EntryMenu K, MapMenu M, CheatMenu F9, VoiceChatPushToTalk T, ShowMouse LeftAlt, BoatBoost LeftShift, "
        + "BoatSailControl Q, BoatSailRotateLeft Z, BoatSailRotateRight X, BuildingSelectNextItem E, BuildingSelectPreviousItem Q";

    static KeyAction KeyAction(string binding)
    {
        var parts = binding.Split(' ');
        var key = Enum.Parse<KeyCode>(parts[1]);
        return new KeyAction { keyName = parts[0], keyCode = key, defaultKeyCode = key };
    }

    // The world: the game's root objects, the local player's rig, the sea and the camera.
    static void BuildWorld()
    {
        BuildShared();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<BleedBehavior>();
        var rpgCamera = camera.AddComponent(Game.GetType("RPGCamera"));
        EngineHost.SetField(rpgCamera, "cam", camera.AddComponent<Camera>());
        camera.AddComponent<AudioListener>();
        Placeholders.Fill(rpgCamera, 1, false, "Blur", "FrostEffect", "CameraFilterPack_AAA_WaterDropPro", "CameraControl");
        var ocean = new GameObject("Ocean").AddComponent<Crest.OceanRenderer>();

        var player = Root("PlayerCharacter");
        player.tag = "Player";
        player.gameObject.AddComponent<FPSPlayer>().MouseLookComponent = camera.AddComponent<MouseLook>();
        player.gameObject.AddComponent<FPSRigidBodyWalker>().characterController = player.gameObject.AddComponent<CharacterController>();
        Placeholders.Fill(player.gameObject.AddComponent(Game.GetType("PlayerWeapons")), 2, false, "HeadLight", "Light");
        player.gameObject.AddComponent<UltimateSurvival.PlayerEventHandler>();
        EngineHost.SetField(player, "MyBuildController", Placeholders.Fill(player.gameObject.AddComponent(Game.GetType("BuildController"))));
        Placeholders.Fill(player, 2, false, "Storage", "AudioSource", "Animation", "PostProcessVolume");
        // The bag's and the quick slots' sizes, as the player prefab sets them.
        EngineHost.SetField(player.GetType().GetField("playerStorage").GetValue(player), "maxItemsAmount", 15);
        EngineHost.SetField(player.GetType().GetField("quickSlotStorage").GetValue(player), "maxItemsAmount", 8);
        var skills = Array.CreateInstance(Game.GetType("PlayerSkill+PlayerSkillEntry"), Enum.GetValues(Game.GetType("PlayerSkillType")).Length);
        for (int i = 0; i < skills.Length; i++)
        {
            var entry = Activator.CreateInstance(skills.GetType().GetElementType());
            entry.GetType().GetField("skillType").SetValue(entry, Enum.GetValues(Game.GetType("PlayerSkillType")).GetValue(i));
            skills.SetValue(entry, i);
        }
        EngineHost.SetField(player.gameObject.AddComponent(Game.GetType("PlayerSkill")), "skills", skills);

        var globalData = EngineHost.CreatePrefab("GlobalData", typeof(Fusion.NetworkObject), Game.GetType("GlobalData"));
        var globalDataComponent = Placeholders.Fill(globalData.GetComponent(Game.GetType("GlobalData")), 1, true);
        EngineHost.SetField(globalDataComponent, "FemaleDummyPrefab", Dummy("Female").GetComponent<Fusion.NetworkObject>());
        EngineHost.SetField(globalDataComponent, "MaleDummyPrefab", Dummy("Male").GetComponent<Fusion.NetworkObject>());

        var global = Root("Global");
        EngineHost.SetField(global, "player", player);
        EngineHost.SetField(global, "globalDataPrefab", globalDataComponent);
        var saves = new GameObject("PlayerSaveDataManager").AddComponent(Game.GetType("PlayerSaveDataManager"));
        saves.transform.SetParent(global.transform, false);
        foreach (var (field, asset) in new[] { ("playerDefaultStatus", "Default Status"), ("playerDefaultEquipments", "Default Equipments"),
            ("playerDefaultInventory", "Default Inventory"), ("playerDefaultQuickSlots", "Default Quick Slots") })
        {
            EngineHost.SetField(saves, field, Resources.LoadAll("Player/" + asset, typeof(ScriptableObject))[0]);
        }
        EngineHost.SetField(global, "playerSaveDataManager", saves);
        Placeholders.Fill(global, 5, false, "PlayerSaveDataManager", "AutoSaveManager", "EventChannelManager", "QuestItemManager",
            "InGameTextChatSystem", "VoiceChatManager", "BulletHandler");

        // The lock-picking panel of the world's canvas, with its parts and a difficulty profile for each LockDifficulty.
        var lockPanel = Child(global, "LockPanel");
        lockPanel.AddComponent<AudioSource>();
        var picking = lockPanel.AddComponent(Game.GetType("LPLockpicking"));
        foreach (var part in new[] { "cylinder", "lockpickRoot", "imgLockpick" })
        {
            EngineHost.SetField(picking, part, Child(lockPanel.transform, part).AddComponent<RectTransform>());
        }
        EngineHost.SetField(picking, "noLockpickHint", Child(lockPanel.transform, "NoLockpick"));
        EngineHost.SetField(picking, "lockpick", Resources.LoadAll("Items", Game.GetType("Item")).First(i => i.name == "Lockpick"));
        var profiles = Array.CreateInstance(Game.GetType("LockDifficultyProfile"), 4);
        for (int i = 0; i < profiles.Length; i++)
        {
            // Harder locks: a narrower sweet spot and a pick that breaks sooner.
            var profile = Activator.CreateInstance(profiles.GetType().GetElementType());
            foreach (var (field, value) in new[] { ("sweetspotRange", 12f - 3 * i), ("sweetspotExtendRange", 40f - 5 * i), ("lockpickMinTimeToBreak", 1f), ("lockpickMaxTimeToBreak", 4f - i) })
            {
                profile.GetType().GetField(field).SetValue(profile, value);
            }
            profiles.SetValue(profile, i);
        }
        EngineHost.SetField(picking, "lockDifficultyProfiles", profiles);
        var locks = Array.CreateInstance(picking.GetType(), 1);
        locks.SetValue(picking, 0);
        EngineHost.SetField(global, "lockObjects", locks);
        // The cooking menu's recipe button, as the screen's prefab holds it.
        var makeFood = (Component)global.GetType().GetField("uiMakeFood").GetValue(global);
        var recipe = ((Transform)makeFood.GetType().GetField("CookBookSeed").GetValue(makeFood)).gameObject;
        recipe.AddComponent<Button>();
        Placeholders.Fill(recipe.AddComponent(Game.GetType("CookFoodIcon")), 2);

        // Panels that the game opens are hidden in the scene: the conversation, the lock picking, the new blueprint.
        var dialogue = (Component)global.GetType().GetField("uiDialogue").GetValue(global);
        ((GameObject)dialogue.GetType().GetField("panel", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(dialogue)).SetActive(false);
        foreach (Component panel in (Array)global.GetType().GetProperty("LockObjects").GetValue(global))
        {
            panel.gameObject.SetActive(false);
        }
        ((Component)global.GetType().GetProperty("UIServerConsole").GetValue(global)).gameObject.SetActive(false);
        var combat = (Component)global.GetType().GetField("uiCombat").GetValue(global);
        ((GameObject)combat.GetType().GetField("NewBlueprintPanel").GetValue(combat)).SetActive(false);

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
