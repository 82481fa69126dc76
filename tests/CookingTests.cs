using System.Linq;
using System.Reflection;
using Fusion;
using UnityEngine;
using Xunit;
using static StationBench;

// Shared by the station tests: a shipped station (src/Resources/Buildings) built from the build menu, used with the keys
// its prompt names; the player walks (W, A, S, D) to what he uses.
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

    // Built as a user builds it: its materials from the cheat panel, B, its tab and entry; Mouse0 places it 4 m ahead.
    // The player walks up to 2 m from it; after his look around (every 5 s) it is in focus.
    public static T Place<T>(string station) where T : Component
    {
        var piece = RM.code.AllBuildings.First(b => b.name == station);
        foreach (var need in piece.GetComponent<Craftable>().itemRequirements) Give(need.item.name, need.amount);
        return CraftingWorld.Build<T>(piece.M_BuildingType, piece.BuildingID);
    }

    // A generator built a step right of the station in focus; the player steps back to the station.
    public static ElectricGenerator Generator()
    {
        Fixtures.Run("hold S 0.6", "hold D 0.5");
        var generator = Place<ElectricGenerator>("Generator");
        Fixtures.Run("hold A 0.5");
        return generator;
    }

    // The generator wired as a user wires (C on the station, a step right, Mouse0 on the generator, with a rubber),
    // fuelled with `fuel` bottles and switched on.
    public static ElectricGenerator Powered(int fuel)
    {
        var generator = Generator();
        Give("Rubber", 1);
        Give("Bottle Of Fuel", fuel);
        Fixtures.Run("key C", "hold D 0.5", "key Mouse0");
        for (int i = 0; i < fuel; i++) Key(KeyCode.C);
        Fixtures.Run("key F", "hold A 0.5");
        return generator;
    }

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

    // The bag gets `amount` of the named item from the cheat panel (F9), which is closed a moment after.
    public static void Give(string name, int amount)
    {
        for (int i = 0; i < amount; i++) Fixtures.Run(Fixtures.GiveItem(name));
        Wait(0.1f);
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
        return Place<Campfire>("Campfire");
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
        // A step right, to the food table.
        Fixtures.Run("hold D 0.3");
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
        Give("Wood Plank", 2);
        Give("Raw Fish", 1);
        var workstation = Place<Workstation>("Stove");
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
