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
        // The cheat panel (F9) lists the shipped items, in the order of their files under Resources/Items.
        var cheat = mainframe.GetType().GetProperty("UICheat").GetValue(mainframe);
        EngineHost.SetField(cheat, "customItems", Resources.LoadAll<Item>("Items"));
        EngineHost.SetField(cheat, "Rareitems", Resources.LoadAll<Item>("Items"));
        // The settings: the microphone level shows in its slider's fill; the key binding panel holds a button per default
        // key, named by its key, the boat's and the building's keys in groups of their own (they share keys with others).
        var settings = ((Mainframe)mainframe).uiSettings;
        var micLevel = (Slider)typeof(UIMicrophoneSelection).GetField("sliderMicrophoneLevel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settings.UIMicrophoneSelection);
        micLevel.fillRect = (RectTransform)new GameObject("Fill", typeof(RectTransform), typeof(Image)).transform;
        micLevel.fillRect.SetParent(micLevel.transform, false);
        var keybinding = (GameObject)typeof(UISettings).GetField("panelKeybinding", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settings);
        // The tab toggles are one group: turning one on turns the others off.
        var tabs = (ToggleGroup)typeof(UISettings).GetField("panelToggleGroup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settings);
        foreach (var tab in typeof(UISettings).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.Name.StartsWith("togglePanel")))
        {
            ((Toggle)tab.GetValue(settings)).group = tabs;
        }
        foreach (var key in DefaultKeys.Split(", ").Select(k => k.Split(' ')[0]))
        {
            var group = key.StartsWith("Boat") ? "Boat" : key.StartsWith("BuildingSelect") ? "Building" : "Player";
            var parent = keybinding.transform.Find(group) ?? Child(keybinding.transform, group).transform;
            var button = Child<LocalizedKeybindingButton>(parent, key);
            EngineHost.SetField(button, "btnKey", button.gameObject.AddComponent<Button>());
            Placeholders.Fill(button);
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
    static Component BuildShared()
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
        // The shipped items' pictures are blank art.
        foreach (Item item in items)
        {
            item.icon ??= new Texture2D(1, 1) { name = item.name };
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
        return rm;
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
        var rm = (RM)BuildShared();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<BleedBehavior>();
        var rpgCamera = camera.AddComponent(Game.GetType("RPGCamera"));
        EngineHost.SetField(rpgCamera, "cam", camera.AddComponent<Camera>());
        camera.AddComponent<AudioListener>();
        Placeholders.Fill(rpgCamera, 1, false, "Blur", "FrostEffect", "CameraFilterPack_AAA_WaterDropPro", "CameraControl");
        var ocean = new GameObject("Ocean").AddComponent<Crest.OceanRenderer>();
        // The island's ground: sand (the Desert layer) under the sea level.
        var sand = new GameObject("Sand") { layer = 14 };
        sand.transform.position = new Vector3(0, -0.5f, 0);
        sand.AddComponent<BoxCollider>().size = new Vector3(4000, 1, 4000);

        var player = Root("PlayerCharacter");
        player.tag = "Player";
        player.gameObject.AddComponent<FPSPlayer>().MouseLookComponent = camera.AddComponent<MouseLook>();
        // The camera goes with the player, and the walker moves the player by the game's move keys.
        camera.transform.SetParent(player.transform, false);
        FPSRigidBodyWalker.MoveInput = () => new Vector2(InputManager.Instance.MoveX, InputManager.Instance.MoveY);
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
        // The entry screen's categories (K), one for each kind of entry.
        var layers = (System.Collections.IList)globalDataComponent.GetType().GetField("DataLayers").GetValue(globalDataComponent);
        foreach (var kind in Enum.GetValues(Game.GetType("DataType")))
        {
            var layer = Activator.CreateInstance(Game.GetType("DataLayer"));
            EngineHost.SetField(layer, "DataType", kind);
            EngineHost.SetField(layer, "localizedItemName", new UnityEngine.Localization.LocalizedString());
            layers.Add(layer);
        }
        DroppedThings((GlobalData)globalDataComponent);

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
        // Another player's name hint is a text.
        ((Transform)combat.GetType().GetField("DummyNameSeed").GetValue(combat)).gameObject.AddComponent<Text>();
        // The dev console's rows hold what it fills in: an item's icon and five texts, an enemy's six texts.
        var devConsole = (UIDevConsole)global.GetType().GetField("uiDevConsole").GetValue(global);
        Child<RawImage>(devConsole.itemListIcon, "Icon");
        foreach (var column in new[] { "Name", "Description", "Price", "Damage", "Armor" })
        {
            Child<Text>(devConsole.itemListIcon, column);
        }
        foreach (var column in new[] { "Name", "Weapon", "Skill", "Damage", "Health", "SightBonus" })
        {
            Child<Text>(devConsole.enemyListIcon, column);
        }
        InventoryScreen(((Global)global).uiInventory, (UICombat)combat);
        // A death box's marker names its owner; a bed's respawn button names the bed.
        ((UICombat)combat).DeathBoxSeed.gameObject.AddComponent<Image>();
        ((UICombat)combat).StoragehBoxSeed.gameObject.AddComponent<Image>();
        Child<Text>(((UICombat)combat).DeathBoxSeed, "PlayerName");
        var bedButton = ((Global)global).uiDeath.BedBtnPrefab;
        bedButton.gameObject.AddComponent<Button>();
        Child<Text>(bedButton, "Text");
        // The map markers of buoys, flags and fish traps are tinted images.
        foreach (var seed in new[] { ((UICombat)combat).BuoySeed, ((UICombat)combat).RaftFlagSeed, ((UICombat)combat).FishnetSeed })
        {
            seed.gameObject.AddComponent<Image>();
        }
        BuildWorldAssets(((Global)global).uiRadio, (GlobalData)globalDataComponent);
        // The guide panel on the world's canvas: its tabs (each a button, a divider between them) and a page for each tab.
        var guide = Child<UIGuidePanel>(global, "UIGuidePanel");
        EngineHost.SetField(guide, "labelRoot", Child(guide, "Labels").transform);
        EngineHost.SetField(guide, "contentRoot", Child(guide, "Pages").transform);
        foreach (var tab in new[] { "Tab0", "Divider", "Tab1" })
        {
            var label = Child(guide.transform.GetChild(0), tab);
            if (tab == "Divider") continue;
            EngineHost.SetField(label.AddComponent<UIBuildingLabel>(), "btnLabel", label.AddComponent<Button>());
            Placeholders.Fill(label.GetComponent<UIBuildingLabel>(), 1);
            Child(guide.transform.GetChild(1), "Page" + tab[3]);
        }
        // The map holds the island (the sand's square), a map unit for every two metres.
        var map = ((Global)global).UIMap;
        EngineHost.SetField(map, "worldSize", new Vector2(4000, 4000));
        EngineHost.SetField(map, "worldSouthWestCorner", new Vector3(-2000, 0, -2000));
        ((RectTransform)typeof(UIMap).GetField("mapDragRoot", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map)).sizeDelta = new Vector2(2000, 2000);

        var world = Root("WorldScene");
        EngineHost.SetField(world, "oceanRenderer", ocean);
        EngineHost.SetField(world, "oceanObject", ocean.gameObject);
        Placeholders.Fill(world);
        // Where a dead player comes back.
        new GameObject("RespawnZone").AddComponent<RespawnZone>().transform.position = new Vector3(40, 0, 40);
        BuildCraftingPrefabs((Global)global, rm);
    }

    // The list entries and rows that the crafting, building, blueprint, trade and HUD screens instantiate, and the
    // building holder the player's build controller copies for a new building.
    static void BuildCraftingPrefabs(Global global, RM rm)
    {
        rm.NeedMaPrefab = RequirementRow("NeedMaPrefab");
        // The placeholders made for these are the screens' children: the prefabs below replace them.
        foreach (var stray in new[] { global.uiWorkstation.Seed, global.uiWorkstation.EmptySeed, global.uiWorkstation.LevelUpMaterialSeed,
            global.uiWorkstation.LevelUpMaterialBGSeed, global.uiBlueprints.BlueprintBtnPre.transform, global.uiBlueprints.UnlockItemSeed.transform,
            global.uiCombat.wishlistIcon, global.uiCombat.buffHint, global.uiCombat.MemberSeed, global.uiCombat.uiConfirmation.transform })
        {
            UnityEngine.Object.Destroy(stray.gameObject);
        }
        // The HUD's confirmation dialog is made when one is asked for.
        global.uiCombat.uiConfirmation = null;
        var inventory = global.uiInventory;
        EngineHost.SetField(inventory, "craftingIconPrefab", Entry<CraftingIcon>("craftingIconPrefab").transform);
        // The category tabs: each selects itself in the group and shows its category.
        var categories = (ButtonGroup)typeof(UIInventory).GetField("CraftingCatogory_ButtonGroup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(inventory);
        foreach (var category in new[] { "weapons", "tools", "clothes", "meds", "materials" })
        {
            var tab = Child<Button>(categories, category);
            Child(tab, "select");
            tab.onClick.AddListener(() => inventory.ButtonChangeCraftingCategory(category));
            categories.Buttons.Add(tab);
        }

        var combat = global.uiCombat;
        // The repair label sits in the repair group, which it shows or hides.
        ((Component)typeof(UICombat).GetField("tmpRepairBuilding", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(combat)).transform
            .SetParent(((GameObject)typeof(UICombat).GetField("repairGroup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(combat)).transform, false);
        var hint = Entry<RollHintEffect>("rollHintTextPrefab", typeof(CanvasGroup));
        Child<Text>(hint, "Count");
        Child<RawImage>(hint, "Icon");
        Child<Text>(hint, "Name");
        combat.rollHintTextPrefab = hint.transform;
        var material = EngineHost.CreatePrefab("MaPrefab", typeof(RectTransform));
        Child<RawImage>(material.transform, "Icon");
        Child<Text>(material.transform, "Count");
        combat.MaPrefab = material.transform;
        var wish = Entry<WishlistIcon>("wishlistIcon");
        wish.buttonCraft.gameObject.AddComponent<Image>();
        // The craft button calls its own entry (in each copy, the copy).
        EngineHost.AddPersistentListener(wish.buttonCraft.onClick, wish.ButtonCraft);
        combat.wishlistIcon = wish.transform;
        var buff = EngineHost.CreatePrefab("buffHint", typeof(RectTransform), typeof(Image));
        Child<Text>(buff.transform, "Text");
        combat.buffHint = buff.transform;
        var member = EngineHost.CreatePrefab("MemberSeed", typeof(RectTransform));
        Child<Text>(member.transform, "Name");
        combat.MemberSeed = member.transform;

        var station = global.uiWorkstation;
        var seed = EngineHost.CreatePrefab("Seed", typeof(RectTransform), typeof(WorkstationCraftButton)).GetComponent<WorkstationCraftButton>();
        seed.NeedMaPrefab = RequirementRow("NeedMaPrefab");
        Placeholders.Fill(seed, 2);
        Child(seed.StudyBtn, "Craft");
        Child(seed.StudyBtn, "Research");
        station.Seed = seed.transform;
        station.EmptySeed = EngineHost.CreatePrefab("EmptySeed", typeof(RectTransform)).transform;
        station.LevelUpMaterialSeed = RequirementRow("LevelUpMaterialSeed");
        station.LevelUpMaterialBGSeed = EngineHost.CreatePrefab("LevelUpMaterialBGSeed", typeof(RectTransform)).transform;

        global.uiBlueprints.BlueprintBtnPre = Entry<BlueprintBtn>("BlueprintBtnPre", typeof(Button));
        global.uiBlueprints.UnlockItemSeed = Entry<ShowBtn>("UnlockItemSeed");
        global.uiBuilding.BuildingPrefab = Entry<BuildingIcon>("BuildingPrefab").transform;
        global.uiFaction.factionIcon = Entry<FactionIcon>("factionIcon").transform;
        var holder = EngineHost.CreatePrefab("BuildingHolder", typeof(BuildingHolder), typeof(AreaNavBaker), typeof(UnityEngine.AI.NavMeshSurface));
        holder.GetComponent<AreaNavBaker>().Surface = holder.GetComponent<UnityEngine.AI.NavMeshSurface>();
        global.Player.MyBuildController.BuildingHolder = holder.GetComponent<BuildingHolder>();

        // The trade screen's offer storages, and its slots: a click on a slot moves one unit.
        var trading = global.uiTrading;
        trading.tradingStorageLeft = Child<TradingStorage>(trading, "tradingStorageLeft");
        trading.tradingStorageRight = Child<TradingStorage>(trading, "tradingStorageRight");
        trading.buttonDeal.onClick.AddListener(trading.ButtonDeal);
        foreach (var (group, name) in new[] { (trading.traderItemIconGroup, "traderItemIconGroup"), (trading.backpackItemIconGroup, "backpackItemIconGroup"),
            (trading.tradingLeftSlotGroup, "tradingLeftSlotGroup"), (trading.tradingRightSlotGroup, "tradingRightSlotGroup") })
        {
            for (int i = 0; i < 20; i++)
            {
                var slot = Child<TradingSlot>(group, name + i);
                slot.conditionBar = Child<Image>(Child(slot, "conditionBarBG").transform, "conditionBar");
                Placeholders.Fill(slot, 2);
                slot.gameObject.AddComponent<Button>().onClick.AddListener(slot.MouseClick);
            }
        }
    }

    // A row showing a needed item: its icon, and its count as its first child.
    static Transform RequirementRow(string name)
    {
        var row = EngineHost.CreatePrefab(name, typeof(RectTransform), typeof(RawImage), typeof(RequiredItemIcon)).GetComponent<RequiredItemIcon>();
        row.CountTxt = Child<Text>(row, "Count");
        row.Icon = row.GetComponent<RawImage>();
        return row.transform;
    }

    // A list entry prefab: a UI object with its component, whose widgets are its own children.
    static T Entry<T>(string name, params Type[] more) where T : Component
    {
        var go = EngineHost.CreatePrefab(name, new[] { typeof(RectTransform), typeof(T) }.Concat(more).ToArray());
        return Placeholders.Fill(go.GetComponent<T>(), 2);
    }

    // What the world spawns for the player's things: an item thrown away (taken back with F), and the bags that a dead
    // player's or an overfull bag's items fall into. A night's sleep skips eight hours.
    static void DroppedThings(GlobalData data)
    {
        var discarded = EngineHost.CreatePrefab("DiscardedItem", typeof(Fusion.NetworkObject), typeof(Rigidbody), typeof(BoxCollider), typeof(DiscardedItem), typeof(Interaction));
        EngineHost.SetField(data, "pfDiscardedItem", discarded.GetComponent<DiscardedItem>());
        foreach (var (name, marker) in new[] { ("DeathBox", MarkerType.DeathBox), ("StorageBox", MarkerType.Storage) })
        {
            var bag = EngineHost.CreatePrefab(name, typeof(Fusion.NetworkObject), typeof(Rigidbody), typeof(BoxCollider), typeof(Storage), typeof(ChestStorage), typeof(DroppedBag), typeof(Interaction));
            bag.GetComponent<DroppedBag>().M_MarkerType = marker;
            EngineHost.SetField(data, name, bag.GetComponent<Fusion.NetworkObject>());
        }
        data.SleepTime = 8;
    }

    // The inventory screen's slots: the bag's and a chest's, the HUD's quick slots, and each equipment slot under the
    // equipment group with what it is for; its discard, split and separate zones take a dropped item.
    static void InventoryScreen(UIInventory inventory, UICombat combat)
    {
        object Get(string field) => typeof(UIInventory).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(inventory);
        void Slots<T>(Transform root, string name, int count) where T : Component
        {
            for (int i = 0; i < count; i++)
            {
                var slot = new GameObject(name + i, typeof(RectTransform));
                slot.transform.SetParent(root, false);
                Placeholders.Fill(slot.AddComponent<T>(), 2);
            }
        }
        Slots<UIInventoryStorageSlot>((Transform)Get("backpackSlotsGroupRoot"), "BagSlot", 30);
        Slots<UIInventoryStorageSlot>((Transform)Get("chestItemIconGroup"), "ChestSlot", 30);
        Slots<UIQuickSlot>(combat.quickSlotIconGroup, "QuickSlot", 8);
        foreach (var type in Enum.GetValues<PlayerEquipmentSlotType>())
        {
            var name = type.ToString();
            var kind = name.TrimEnd('1', '2', '3', '4');
            var slot = (UIEquipmentSlot)Get(char.ToLower(kind[0]) + kind.Substring(1) + "Slot" + name.Substring(kind.Length));
            slot.transform.SetParent((Transform)Get("equipmentSlotsGroupRoot"), false);
            EngineHost.SetField(slot, "equipmentSlotType", Enum.Parse<EquipmentSlotType>(kind));
            EngineHost.SetField(slot, "playerEquipmentSlotType", type);
        }
        ((GameObject)Get("discardZone")).AddComponent<UIInventoryDiscardItem>();
        ((GameObject)Get("ShowSplitPenalBtn")).AddComponent<UIInventorySplitItem>();
        ((GameObject)Get("separateCombinedItemDropArea")).AddComponent<UIInventorySeparateCombinedItem>();
        // The character preview stands in the world, away from the screen (which is hidden until opened).
        ((Transform)Get("renderCharacterLocator")).SetParent(null);
    }

    // The player's networked body, as the dummy prefabs hold it.
    public static Component Dummy(string name)
    {
        var prefab = EngineHost.CreatePrefab(name, typeof(Fusion.NetworkObject), typeof(Fusion.NetworkTransform), typeof(Animator), Game.GetType("PlayerDummy"));
        // The body's model, which a seat moves to the seat's place.
        Child(prefab.transform, "Inside");
        // The eye, at eye height in the body, where others see from and look at.
        var eye = Child(prefab.transform, "Eye").transform;
        eye.localPosition = new Vector3(0, 1.6f, 0);
        ((PlayerDummy)prefab.GetComponent(Game.GetType("PlayerDummy"))).eye = eye;
        var dummy = Placeholders.Fill(prefab.GetComponent(Game.GetType("PlayerDummy")), 2, true);
        // The weapon in the body's hands is the drawn item, given at run time: empty in the prefab.
        UnityEngine.Object.DestroyImmediate(((PlayerDummy)dummy).weaponInHand.gameObject);
        ((PlayerDummy)dummy).weaponInHand = null;
        // The ragdoll's spine: the hit zone that takes bullets and blows.
        var spine = Child(dummy, "Spine");
        spine.AddComponent<BoxCollider>().size = Vector3.one * 0.6f;
        spine.AddComponent<Rigidbody>();
        spine.AddComponent<Ballistics.LivingBallisticObject>();
        var part = spine.AddComponent<DamageableBodyPart>();
        (part.crashtype, part.mainObj) = (DamageableBodyPartType.Body, prefab);
        ((PlayerDummy)dummy).bones = new[] { spine.transform };
        return dummy;
    }

    // The tutorial's notes in drifting bottles (one drifts up every two minutes until the last is read); the radio
    // screen's message list and the broadcasts that the radio system sends at their day and hour; the sky's weathers
    // that a saved world names.
    static void BuildWorldAssets(UIRadio radio, GlobalData data)
    {
        var bottle = EngineHost.CreatePrefab("DriftingBottle", typeof(Interaction), typeof(DriftingBottle));
        data.DriftingBottle = Placeholders.Fill(bottle.GetComponent<DriftingBottle>(), 1, true).transform;
        for (int i = 1; i <= 3; i++)
        {
            data.DriftingBottleDatas.Add(new DriftingBottleData { Index = i, Content = new UnityEngine.Localization.LocalizedString() });
        }
        (data.MaxTutorialIndex, data.GenerateTutorialBottleInterval) = (3, 120);

        ((RectTransform)typeof(UIRadio).GetField("radioMessageContentRoot", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(radio)).sizeDelta = new Vector2(600, 800);
        var messages = Resources.LoadAll<RadioMessage>("Radio");
        EngineHost.SetField(Mainframe.code.RadioSystem, "timeTriggerRadioMessages", messages.Select((m, i) => new TimeTriggeredRadioMessage { day = 1, hour = 20 + i, radioMessage = m }).ToArray());
        EngineHost.SetField(UnityEngine.Object.FindObjectOfType<RM>(), "enviroWeatherPresets", new[] { "Clear", "Cloudy", "Rain", "Storm" }
            .Select(n => { var w = ScriptableObject.CreateInstance<EnviroWeatherPreset>(); w.name = n; return w; }).ToList());
    }

    static void BuildDisclaimer()
    {
        var ui = Root<UIDisclaimer>("UIDisclaimer");
        EngineHost.SetField(ui, "btnContinue", Child<Button>(ui, "btnContinue"));
        EngineHost.SetField(ui, "loadingHint", Child(ui, "loadingHint"));
    }
}
