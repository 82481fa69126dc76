using System.Linq;
using System.Reflection;
using Fusion;
using UnityEngine;
using Xunit;
using static StationBench;

// Shared by the station tests (cooking, processing, farming, fishing): a shipped station (src/Resources/Buildings/Stations)
// placed in front of the player, used with the keys its prompt names.
public static class StationBench
{
    public static NetworkRunner Runner => Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
    public static PlayerCharacter Me => Global.code.Player;

    // A serialized (private) field's value.
    public static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    // The player turns with the mouse to face the object, so it wins the focus.
    public static void Aim(Component target)
    {
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        var to = Quaternion.LookRotation(target.transform.position - cam.position).eulerAngles;
        global::Player.Execute(System.FormattableString.Invariant($"mouse {Mathf.DeltaAngle(cam.eulerAngles.y, to.y)} {Mathf.DeltaAngle(to.x, cam.eulerAngles.x)}"));
    }

    // The station as the build menu places it, 1.5 m in front of the player, where the player's focus picks it up.
    public static T Place<T>(string station) where T : Component
    {
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        var no = Runner.Spawn(Resources.LoadAll<NetworkObject>("Buildings/Stations/" + station)[0], cam.position + cam.forward * 1.5f, Quaternion.identity);
        EngineHost.Step(global::Player.FrameTime);
        return no.GetComponent<T>();
    }

    // A generator placed beside the station, wired to it, fuelled with `fuel` bottles and switched on.
    public static ElectricGenerator Powered(Component station, int fuel)
    {
        var generator = Place<ElectricGenerator>("Generator");
        generator.transform.position = station.transform.position + station.transform.right * 2;
        StationRig.Connect(generator, station);
        Give("Bottle Of Fuel", fuel);
        Aim(generator);
        for (int i = 0; i < fuel; i++) Key(KeyCode.C);
        Key(KeyCode.F);
        return generator;
    }

    public static T Comp<T>(GameObject parent, string name) where T : Component => Child(parent, name, typeof(T)).GetComponent<T>();

    public static GameObject Child(GameObject parent, string name, params System.Type[] types)
    {
        var go = new GameObject(name, types);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static void Key(KeyCode key)
    {
        global::Player.Execute("key " + key);
        EngineHost.Step(global::Player.FrameTime);
    }

    public static void Hold(KeyCode key, float seconds) => global::Player.Execute($"hold {key} {seconds}");

    public static void Wait(float seconds) => global::Player.Run(seconds);

    public static Item ItemOf(string name) => RM.code.allItems.items.Single(t => t.name == name).GetComponent<Item>();

    // The bag gets `amount` of the named item from the cheat panel (F9).
    public static void Give(string name, int amount)
    {
        for (int i = 0; i < amount; i++) Fixtures.Run(Fixtures.GiveItem(name));
    }

    public static int Count(string name) => Me.GetItemAmountByID(ItemOf(name).ItemID);

    public static void EnterWorld() => Fixtures.EnterWorld();
}

public class CookingTests : GameTest
{
    // C adds planks up to the fire's capacity; one burns away per burn time.
    [Fact]
    public void PlainFireTakesPlanksUpToItsCapacityAndBurnsOneLogPerBurnTime()
    {
        EnterWorld();
        Give("Wood Plank", 4);
        var fire = Place<SimpleCampfire>("SimpleCampfire");

        Key(KeyCode.C);
        Assert.Equal(1, fire.WoodCount);
        Assert.True(fire.Fire.activeSelf);
        for (int i = 0; i < 3; i++) Key(KeyCode.C);
        Assert.Equal(3, fire.WoodCount);
        Assert.Equal(1, Count("Wood Plank"));
        Assert.True(fire.Woods.All(w => w.activeSelf));

        Wait(fire.ConsumeFuelTime + 0.5f);
        Assert.Equal(2, fire.WoodCount);
    }

    static Campfire Campfire()
    {
        Give("Wood Plank", 1);
        var campfire = Place<Campfire>("Campfire");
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
        var campfire = Campfire();

        Key(KeyCode.C);
        Assert.Equal(1, campfire.Fuel);
        Key(KeyCode.F);
        Assert.True(Global.code.uiMakeFood.gameObject.activeSelf);
        global::Player.Execute("click CookFoodIcon.Cook");
        Assert.Equal(0, Count("Raw Fish"));
        Assert.True(campfire.IsCooking);

        Wait(campfire.M_CookBooks[0].CookTime + 1);
        Assert.True(campfire.IsFinished);
        Aim(campfire.M_FoodTable);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Cooked Fish"));
        Assert.Equal(1, Count("Coal"));
        Assert.False(campfire.IsFinished);
    }

    // A recipe needs its raw food; one started with no wood waits (prepared) and starts when wood is added.
    [Fact]
    public void RecipeChosenWithoutWoodStartsWhenWoodIsAdded()
    {
        EnterWorld();
        var campfire = Campfire();
        Key(KeyCode.F);
        global::Player.Execute("click CookFoodIcon.Cook");
        Assert.False(campfire.Prepared);
        Give("Raw Fish", 1);
        global::Player.Execute("click CookFoodIcon.Cook");
        Wait(3);
        Assert.True(campfire.Prepared);
        Assert.False(campfire.IsCooking);

        Key(KeyCode.C);
        Assert.True(campfire.IsCooking);
    }

    // The campfire under a cooking workstation: C adds wood, F opens the workstation's menu, a recipe puts the lid
    // up and burns wood while it cooks; F then takes the dish and coal.
    [Fact]
    public void WorkstationCampfireCooksWhileFuelledAndGivesTheDish()
    {
        EnterWorld();
        Give("Log", 3);
        Give("Wood Plank", 2);
        Give("Raw Fish", 1);
        // B, the food tab, the stove's entry (the tab's last); a click places it, the right button ends placing, B closes the menu.
        Fixtures.Run("key B", "click UIBuilding.ChangeSpecificType " + (int)BuildType.O_Food, "click BuildingIcon.Build", "wait 0.1", "key Mouse0", "wait 0.1", "key Mouse1", "wait 0.1", "key B", "wait 0.1");
        var workstation = Assert.Single(Global.code.PlayerBuildings, b => b.GetComponent<CampfireDisplay>()).GetComponent<Workstation>();
        Assert.Equal(0, Count("Log"));
        // The player walks up to it.
        Fixtures.Run("hold W 0.5");
        Aim(workstation);
        var display = workstation.GetComponent<CampfireDisplay>();

        Key(KeyCode.C);
        Key(KeyCode.C);
        Assert.Equal(2, display.Fuel);
        Key(KeyCode.F);
        // The authority hands this player the workstation's menu; the recipe's craft button starts the dish.
        Assert.True(workstation.ControllingUI);
        global::Player.Execute("click WorkstationCraftButton.StudyBtn");
        Assert.True(display.IsReady);
        Assert.True(workstation.IsWorking);
        Assert.Equal(0, Count("Raw Fish"));

        Wait(ItemOf("Fish Soup").GetComponent<Craftable>().NeedTime + 0.5f);
        Assert.True(workstation.IsFinished);
        Assert.False(display.IsReady);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Fish Soup"));
        Assert.Equal(1, Count("Coal"));
    }

    static Gridiron Grill()
    {
        Give("Wood Plank", 1);
        Give("Raw Fish", 1);
        return Place<Gridiron>("Gridiron");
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

        Wait(grill.CookTime + 0.5f);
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
        Wait(grill.CookTime + 0.5f);
        Assert.True(grill.IsFinished);
        var hunger = Me.Hunger = 50;
        Key(KeyCode.C);
        Assert.True(Me.Hunger > hunger);
        Assert.Equal(0, Count("Cooked Fish"));
        Assert.Equal(1, Count("Coal"));
    }
}
