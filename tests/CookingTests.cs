using System;
using System.Linq;
using System.Reflection;
using Fusion;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Xunit;
using static StationBench;

// Shared rig for the station tests (cooking, processing, farming, fishing): a station prefab built as the editor
// would (NetworkObject + station + Interaction), spawned in front of the player, driven by the F / C keys.
public static class StationBench
{
    public static NetworkRunner Runner => Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
    public static PlayerCharacter Me => Global.code.Player;
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // The station's prefab: its key prompt is an indicator prefab of the given type with blank widgets.
    public static GameObject Prefab(string name, Type indicator, params Type[] types)
    {
        var go = EngineHost.CreatePrefab(name, new[] { typeof(NetworkObject) }.Concat(types).Append(typeof(Interaction)).ToArray());
        var interaction = go.GetComponent<Interaction>();
        interaction.root = go.transform;
        interaction.InteractionTime = 0;
        EngineHost.SetField(interaction, "pfInteractionIndicator", Indicator(name, indicator));
        foreach (var station in types.Select(go.GetComponent)) Wire(station, interaction);
        return go;
    }

    // A separate interactable part of a station (its own Interaction and prompt).
    public static Interaction Prompt(GameObject go, Type indicator)
    {
        var interaction = go.AddComponent<Interaction>();
        interaction.root = go.transform;
        interaction.InteractionTime = 0;
        EngineHost.SetField(interaction, "pfInteractionIndicator", Indicator(go.name, indicator));
        return interaction;
    }

    // An indicator prefab with blank widgets; its localized texts carry the variables the prompt fills.
    static Component Indicator(string name, Type indicator)
    {
        var prompt = Placeholders.Fill(EngineHost.CreatePrefab(name + "Indicator", indicator).GetComponent(indicator), 2, true);
        for (var t = indicator; t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
            {
                if (f.GetValue(prompt) is UnityEngine.Localization.Components.LocalizeStringEvent text)
                {
                    foreach (var v in new[] { "operation", "amount", "itemInProduction", "itemName" }.Where(v => !text.StringReference.TryGetValue(v, out _)))
                        text.StringReference.Add(v, new StringVariable());
                }
            }
        }
        return prompt;
    }

    // Wires the station (its WireComponent) to a generator; returns the generator to switch.
    public static ElectricGenerator Power(GameObject prefab, bool on = true)
    {
        var generator = EngineHost.CreatePrefab("Generator", typeof(WireComponent), typeof(ElectricGenerator));
        var wire = generator.GetComponent<WireComponent>();
        wire.M_ElectricGenerator = generator.GetComponent<ElectricGenerator>();
        wire.M_ElectricGenerator.isOn = on;
        prefab.GetComponent<WireComponent>().connections.Add(wire);
        return wire.M_ElectricGenerator;
    }

    // A serialized (private) field's value.
    public static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, All).GetValue(target);

    // The scroll rows (one per item the player holds) a furnace's or planter's prompt shows, as its prefab holds them.
    public static Component WithRows(Component indicator)
    {
        var row = EngineHost.CreatePrefab("Row", typeof(InteractionIndicatorHorizontalScrollViewContentItem)).GetComponent<InteractionIndicatorHorizontalScrollViewContentItem>();
        EngineHost.SetField(indicator, "pfInteractionIndicatorHorizontalScrollViewContentItem", Placeholders.Fill(row, 2, true));
        return indicator;
    }

    public static Component IndicatorOf(GameObject prefab) => Get<Component>(prefab.GetComponent<Interaction>(), "pfInteractionIndicator");

    // The player turns to face the object, so it wins the focus.
    public static void Aim(Component target)
    {
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        cam.rotation = Quaternion.LookRotation(target.transform.position - cam.position);
        EngineHost.Step(global::Player.FrameTime);
    }

    public static T Comp<T>(GameObject parent, string name) where T : Component => Child(parent, name, typeof(T)).GetComponent<T>();

    // An interactable part of a station (its own Interaction and prompt), x metres to the side.
    public static T Part<T>(GameObject parent, string name, float x, Type indicator) where T : Component
    {
        var go = Child(parent, name);
        go.transform.localPosition = new Vector3(x, 0, 0);
        var interaction = Prompt(go, indicator);
        return Wire(go.AddComponent<T>(), interaction);
    }

    static T Wire<T>(T part, Interaction interaction) where T : Component
    {
        foreach (var f in part.GetType().GetFields(All).Where(f => f.FieldType == typeof(Interaction))) f.SetValue(part, interaction);
        return part;
    }

    public static GameObject Child(GameObject parent, string name, params Type[] types)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (var t in types) go.AddComponent(t);
        return go;
    }

    // Spawns the station 1.5 m in front of the view camera, where the player's focus picks it up.
    public static T Spawn<T>(GameObject prefab) where T : Component
    {
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        var no = Runner.Spawn(prefab, cam.position + cam.forward * 1.5f, Quaternion.identity);
        EngineHost.Step(global::Player.FrameTime);
        return no.GetComponent<T>();
    }

    public static void Key(KeyCode key)
    {
        Input.HostPress(key);
        EngineHost.Step(global::Player.FrameTime);
        EngineHost.Step(global::Player.FrameTime);
    }

    public static void Hold(KeyCode key, float seconds)
    {
        Input.HostSetKey(key, true);
        global::Player.Run(seconds);
        Input.HostSetKey(key, false);
        EngineHost.Step(global::Player.FrameTime);
    }

    public static void Wait(float seconds) => global::Player.Run(seconds);

    public static Item ItemOf(string name) => RM.code.allItems.items.Single(t => t.name == name).GetComponent<Item>();

    // The bag gets `amount` of the named item.
    public static void Give(string name, int amount)
    {
        var item = Utility.Instantiate(ItemOf(name));
        item.Amount = amount;
        Me.playerStorage.AddItem(item);
    }

    public static int Count(string name) => Me.GetItemAmountByID(ItemOf(name).ItemID);

    // The world, with what its scene holds for the stations (the resource manager's items, prompts, sounds).
    public static void EnterWorld()
    {
        Fixtures.EnterWorld();
        // Messages on view (a load error of other parts) are confirmed, as the user would.
        foreach (var note in Get<System.Collections.IList>(Mainframe.code, "_notifications").Cast<Component>().ToList())
            Get<UnityEngine.UI.Button>(note, "btnConfirm").onClick.Invoke();
        // The inventory's character preview stands in the world, not under the closed screen.
        var preview = Get<Transform>(Global.code.uiInventory, "renderCharacterLocator");
        preview.SetParent(null);
        // The "+n item" hint the HUD shows for a gain, as its prefab holds it.
        var hint = EngineHost.CreatePrefab("RollHint", typeof(CanvasGroup), typeof(RollHintEffect));
        Comp<UnityEngine.UI.Text>(hint, "Count");
        Comp<UnityEngine.UI.RawImage>(hint, "Icon");
        Comp<UnityEngine.UI.Text>(hint, "Name");
        Global.code.uiCombat.rollHintTextPrefab = hint.transform;
        // The cooking menu's recipe button, as the screen's prefab holds it.
        var seed = EngineHost.CreatePrefab("CookBookSeed", typeof(UnityEngine.UI.Button), typeof(CookFoodIcon));
        Global.code.uiMakeFood.CookBookSeed = Placeholders.Fill(seed.GetComponent<CookFoodIcon>(), 2, true).transform;
        foreach (var (field, item) in new[] { ("WoodPlank", "Plank"), ("Coal", "Coal"), ("IronIngot", "Iron Ingot"), ("HLWoodPlank", "Sawn Plank"),
            ("ChemicalSubstance", "Chemical Substance"), ("bottleOfFuel", "Bottle Of Fuel"), ("EmptyWaterBottle", "Empty Water Bottle"),
            ("FreshWaterBottle", "Fresh Water Bottle"), ("Battery", "Battery"), ("AirTank", "Air Tank") })
            EngineHost.SetField(RM.code, field, ItemOf(item));
        global::Player.Run(0.1f);
    }
}

public class CookingTests
{
    [Fact]
    public void PlainFireTakesPlanksUpToItsCapacityAndBurnsOneLogPerBurnTime()
    {
        EnterWorld();
        var prefab = Prefab("SimpleCampfire", typeof(SimpleCampfireIndicator), typeof(SimpleCampfire));
        var fire = prefab.GetComponent<SimpleCampfire>();
        fire.Fire = Child(prefab, "Fire");
        fire.Woods = new() { Child(prefab, "Wood1"), Child(prefab, "Wood2") };
        fire.MaxWoodCount = 2;
        fire.ConsumeFuelTime = 5;
        Give("Plank", 3);
        fire = Spawn<SimpleCampfire>(prefab);

        Key(KeyCode.C);
        Assert.Equal(1, fire.WoodCount);
        Assert.True(fire.Fire.activeSelf);
        Key(KeyCode.C);
        Key(KeyCode.C);
        // Full at two: the third plank stays in the bag.
        Assert.Equal(2, fire.WoodCount);
        Assert.Equal(1, Count("Plank"));
        Assert.True(fire.Woods.All(w => w.activeSelf));

        Wait(5.5f);
        Assert.Equal(1, fire.WoodCount);
        Wait(5f);
        Assert.Equal(0, fire.WoodCount);
        Assert.False(fire.Fire.activeSelf);
    }

    // A recipe campfire cooking grilled fish (one raw fish), with its food table beside it.
    static Campfire Campfire(int cookTime)
    {
        var book = EngineHost.CreatePrefab("Grilled Fish", typeof(CookBook)).GetComponent<CookBook>();
        book.requiredRawFoods = new() { new CraftingItemRequirement { item = ItemOf("Raw Fish").transform, amount = 1 } };
        book.Harvested = ItemOf("Cooked Fish").transform;
        book.CookTime = cookTime;
        var prefab = Prefab("Campfire", typeof(CampfireIndicator), typeof(Campfire));
        var campfire = prefab.GetComponent<Campfire>();
        campfire.M_CookBooks = new() { book };
        campfire.MaxFuel = 2;
        campfire.ConsumeFuelTime = 30;
        campfire.MinCoalCount = campfire.MaxCoalCount = 1;
        campfire.fire = Child(prefab, "fire");
        campfire.Lid = Comp<Animation>(prefab, "Lid");
        campfire.M_FoodTable = Part<FoodTable>(prefab, "FoodTable", 1, typeof(CampfireIndicator));
        campfire.M_FoodTable.campfire = campfire;
        Give("Plank", 1);
        campfire = Spawn<Campfire>(prefab);
        Aim(campfire);
        return campfire;
    }

    // The recipe campfire: C adds wood, F opens the cooking menu, a recipe click spends the raw food; after the
    // cook time the dish is on the food table, and F there gives the dish and coal.
    [Fact]
    public void RecipeCampfireCooksTheChosenDishOntoItsFoodTable()
    {
        EnterWorld();
        Give("Raw Fish", 1);
        var campfire = Campfire(3);

        Key(KeyCode.C);
        Assert.Equal(1, campfire.Fuel);
        Key(KeyCode.F);
        Assert.True(Global.code.uiMakeFood.gameObject.activeSelf);
        Global.code.uiMakeFood.CookBookRoot.GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(0, Count("Raw Fish"));
        Assert.True(campfire.IsCooking);

        Wait(4);
        Assert.True(campfire.IsFinished);
        Assert.Equal(1, campfire.M_FoodTable.transform.childCount);
        Aim(campfire.M_FoodTable);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Cooked Fish"));
        Assert.Equal(1, Count("Coal"));
        Assert.False(campfire.IsFinished);
    }

    // A recipe needs its raw food; one started with no wood waits (prepared, lid up) and starts when wood is added.
    [Fact]
    public void RecipeChosenWithoutWoodStartsWhenWoodIsAdded()
    {
        EnterWorld();
        var campfire = Campfire(2);
        var book = campfire.M_CookBooks[0];
        Key(KeyCode.F);
        Global.code.uiMakeFood.Cook(book);
        Assert.False(campfire.Prepared);
        Give("Raw Fish", 1);
        Global.code.uiMakeFood.Cook(book);
        Wait(3);
        Assert.True(campfire.Prepared);
        Assert.False(campfire.IsCooking);
        Assert.Equal(0, campfire.ProductionTimer);

        Key(KeyCode.C);
        Assert.True(campfire.IsCooking);
        Wait(2.5f);
        Assert.True(campfire.IsFinished);
    }

    // The campfire under a cooking workstation: C adds wood, F opens the workstation's menu, a recipe puts the lid
    // up and burns wood while it cooks; F then takes the dish and coal.
    [Fact]
    public void WorkstationCampfireCooksWhileFuelledAndGivesTheDish()
    {
        EnterWorld();
        var prefab = Prefab("Stove", typeof(CampfireDisplayIndicator), typeof(Workstation), typeof(CampfireDisplay));
        var display = prefab.GetComponent<CampfireDisplay>();
        display.M_Workstation = prefab.GetComponent<Workstation>();
        display.M_Workstation.workstationType = WorkstationType.Stove;
        EngineHost.SetField(display, "Lid", Comp<Animation>(prefab, "Lid"));
        EngineHost.SetField(display, "fire", Child(prefab, "fire"));
        var foodRoot = Child(prefab, "FoodRoot");
        Comp<Item>(foodRoot, "Fish Soup").ItemID = ItemOf("Fish Soup").ItemID;
        EngineHost.SetField(display, "FoodRoot", foodRoot.transform);
        EngineHost.SetField(display, "ConsumeFuelTime", 2);
        display.MaxFuel = 3;
        display.MinCoalCount = display.MaxCoalCount = 2;
        Give("Plank", 2);
        Give("Raw Fish", 1);
        var workstation = Spawn<Workstation>(prefab);
        display = workstation.GetComponent<CampfireDisplay>();

        Key(KeyCode.C);
        Key(KeyCode.C);
        Assert.Equal(2, display.Fuel);
        Key(KeyCode.F);
        // The authority hands this player the workstation's menu; its craft button calls CraftItem.
        Assert.True(workstation.ControllingUI);
        Assert.True(workstation.CraftItem(ItemOf("Fish Soup").transform));
        Assert.True(display.IsReady);
        Assert.True(workstation.IsWorking);
        Assert.Equal(0, Count("Raw Fish"));

        Wait(3.5f);
        Assert.True(workstation.IsFinished);
        Assert.False(display.IsReady);
        Assert.Equal(1, display.Fuel);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Fish Soup"));
        Assert.Equal(2, Count("Coal"));
    }

    static Gridiron Grill()
    {
        var prefab = Prefab("Gridiron", typeof(GridironIndicator), typeof(Gridiron));
        var grill = prefab.GetComponent<Gridiron>();
        grill.fire = Child(prefab, "fire");
        grill.FoodHolder = Child(prefab, "FoodHolder").transform;
        foreach (var food in new[] { "Raw Fish", "Cooked Fish" }) Comp<Item>(grill.FoodHolder.gameObject, food).ItemID = ItemOf(food).ItemID;
        grill.MaxFuel = 2;
        grill.ConsumeFuelTime = 30;
        grill.CookTime = 3;
        grill.MinCoalCount = grill.MaxCoalCount = 1;
        // The prompt's food buttons, as its prefab holds them.
        var button = EngineHost.CreatePrefab("FoodBtn", typeof(RectTransform), typeof(UnityEngine.UI.Button));
        Child(button, "select");
        ((GridironIndicator)IndicatorOf(prefab)).FoodBtnPrefab = Placeholders.Fill(button.AddComponent<FoodBtn>(), 2, true).transform;
        Give("Plank", 1);
        Give("Raw Fish", 1);
        return Spawn<Gridiron>(prefab);
    }

    // The grill: C adds wood, F puts the selected raw food on; after the cook time the cooked food shows, and F
    // takes it with coal.
    [Fact]
    public void GrillCooksTheSelectedRawFoodAndGivesItWithCoal()
    {
        EnterWorld();
        var grill = Grill();

        Key(KeyCode.C);
        Key(KeyCode.F);
        Assert.Equal(ItemOf("Raw Fish").ItemID, grill.RawFood);
        Assert.Equal(0, Count("Raw Fish"));
        Assert.True(grill.PrepareFood.gameObject.activeSelf);

        Wait(3.5f);
        Assert.True(grill.IsFinished);
        Assert.True(grill.FinishFood.gameObject.activeSelf);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Cooked Fish"));
        Assert.Equal(1, Count("Coal"));
        Assert.False(grill.IsFinished);
        Assert.Equal(0, grill.ItemInProduction);
    }

    // With food on the grill a second raw food is refused (it stays in the bag); C on a finished grill eats the food.
    [Fact]
    public void GrillHoldsOneFoodAndCEatsItWhenDone()
    {
        EnterWorld();
        var grill = Grill();
        Give("Raw Fish", 1);
        Key(KeyCode.F);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Raw Fish"));

        Key(KeyCode.C);
        Wait(3.5f);
        Assert.True(grill.IsFinished);
        var hunger = Me.Hunger = 50;
        Key(KeyCode.C);
        Assert.True(Me.Hunger > hunger);
        Assert.Equal(0, Count("Cooked Fish"));
        Assert.Equal(1, Count("Coal"));
    }
}
