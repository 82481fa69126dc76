using System.Linq;
using UnityEngine;
using Xunit;
using static StationBench;

// Farming (planter and seeds) and fishing (rod and hook, fish trap, fish spawner).
public class FarmingFishingTests : GameTest
{
    // F plants the selected seed (its crop's model shows, growing); when ripe F harvests the crop.
    [Fact]
    public void PlanterGrowsTheSeedIntoItsCrop()
    {
        EnterWorld();
        Give("Potato Seed", 1);
        var planter = Place<Planter>("Planter");
        var models = Get<GameObject>(planter, "plantModelRoot");

        Key(KeyCode.F);
        Assert.Equal(ItemOf("Potato Seed").ItemID, planter.SeedPlanted);
        Assert.Equal(0, Count("Potato Seed"));
        Assert.True(models.transform.Find("Potato").gameObject.activeSelf);
        Assert.False(models.transform.Find("Tree").gameObject.activeSelf);
        Wait(planter.itemProduceDuration / 2);
        Assert.InRange(models.transform.Find("Potato").localScale.x, 0.3f, 0.7f);

        Wait(planter.itemProduceDuration / 2 + 1);
        Assert.True(planter.HasItemToTake);
        Key(KeyCode.F);
        Assert.Equal(2, Count("Potato"));
        Assert.Equal(0, planter.SeedPlanted);
        Assert.False(models.activeSelf);
    }

    // Every try interval the trap may catch a fish up to its capacity, held where it was placed, and its prompt
    // shows the count; the trap and its catch are kept with the world; F empties it into the bag.
    [Fact]
    public void FishTrapCatchesUpToItsCapacityAndGivesTheFish()
    {
        EnterWorld();
        var trap = Place<FishTrap>("FishTrap");
        var placed = trap.transform.position;
        var interval = Get<float>(trap, "tryCatchFishInterval");
        // A lucky spot: every try catches.
        EngineHost.SetField(trap, "catchFishChance", 1f);

        trap.transform.position += new Vector3(3, 0, 3);
        Wait(interval * 2 + 1);
        Assert.Equal(2, trap.FishCaughtAmount);
        Assert.Equal(placed.x, trap.transform.position.x, 3);
        Assert.Equal(placed.z, trap.transform.position.z, 3);
        var prompt = Get<UnityEngine.Localization.Components.LocalizeStringEvent>(trap.GetComponent<Interaction>().InteractionIndicator, "localizedStringFishTrap");
        Assert.Equal($"{trap.FishCaughtAmount}/{trap.fishCapacity}", prompt.StringReference["amount"].ToString());

        RadioTreasureTests.SaveAndPlayAgain();
        trap = Object.FindObjectsOfType<FishTrap>().Single();
        Assert.Equal(2, trap.FishCaughtAmount);
        Key(KeyCode.F);
        Assert.Equal(2, Count("Raw Fish"));
        Assert.Equal(0, trap.FishCaughtAmount);
    }

    static FishSpawner Spawner(int max, int regrow)
    {
        var fish = EngineHost.CreatePrefab("Fish", typeof(Fusion.NetworkObject));
        var go = EngineHost.CreatePrefab("FishSpawner", typeof(BoxCollider), typeof(FishSpawner));
        var spawner = go.GetComponent<FishSpawner>();
        spawner.FishPrefa = fish.transform;
        spawner.generatedItems = new CommonArray();
        spawner.generatedItemsGroup = Child(go, "Fishes");
        EngineHost.SetField(spawner, "maxAmount", max);
        EngineHost.SetField(spawner, "regenerationInterval", regrow);
        spawner.range = 50;
        return Object.Instantiate(go).GetComponent<FishSpawner>();
    }

    // The server's spawner fills its zone with fish while a player is within range, and regrows one per interval
    // after a catch.
    [Fact]
    public void FishSpawnerStocksItsZoneNearPlayersAndRegrows()
    {
        EnterWorld();
        var spawner = Spawner(3, 4);
        Wait(6);
        Assert.Equal(3, spawner.generatedItems.items.Count);
        Assert.True(spawner.generatedItemsGroup.activeSelf);
        Assert.All(spawner.generatedItems.items, f => Assert.Equal(spawner.generatedItemsGroup.transform, f.parent));

        // A fish is caught: the spawner counts one less until the regrowth tick.
        var caught = spawner.generatedItems.items[0];
        spawner.generatedItems.RemoveItem(caught);
        spawner.Amount--;
        Wait(5.5f);
        Assert.Equal(3, spawner.Amount);
        Assert.Equal(3, spawner.generatedItems.items.Count);
    }

    // The spawner stays empty and hidden while no player is within range.
    [Fact]
    public void FishSpawnerFarFromPlayersSpawnsNothing()
    {
        EnterWorld();
        var spawner = Spawner(3, 600);
        spawner.transform.position = new Vector3(500, 0, 500);
        Wait(6);
        Assert.Empty(spawner.generatedItems.items);
        Assert.False(spawner.generatedItemsGroup.activeSelf);
    }

    // The fire button casts the drawn rod; after the bite time the fish panel opens; the fire button pulls, which lands
    // a fish while the indicator is on the target and loses it off target.
    [Theory]
    [InlineData(0, 1)]
    [InlineData(-60, 0)]
    public void RodLandsAFishOnlyWhenPulledOnTarget(float offTarget, int fish)
    {
        EnterWorld();
        Fixtures.Run(Fixtures.GiveItem("Fishing Rod"));
        Fixtures.Run("key Tab", "drag BagSlot0 QuickSlot0", "key Tab", "key Alpha1", "key Mouse0", "wait 1");
        var rod = Me.CurFishingRod;
        Assert.True(rod.IsFishing);
        Wait(rod.hookTime);
        var combat = Global.code.uiCombat;
        Assert.True(combat.FishPenal.activeSelf);

        // The user pulls when the moving indicator is there.
        EngineHost.SetField(combat, "tempYPos", combat.FishTarget.localPosition.y + offTarget);
        Fixtures.Run("key Mouse0");
        Assert.False(combat.FishPenal.activeSelf);
        Assert.Equal(fish, Count("Raw Fish"));
        Wait(1);
        Assert.False(rod.IsFishing);
        Assert.Equal(rod.transform, rod.Hook.parent);
    }

    // A tree seed: when ripe the planter spawns the tree to chop, in place of the growing sapling model.
    [Fact]
    public void RipeTreeReplacesItsSaplingModel()
    {
        EnterWorld();
        Give("Tree Seed", 1);
        var planter = Place<Planter>("Planter");
        var sapling = Get<GameObject>(planter, "plantModelRoot").transform.Find("Tree");

        Key(KeyCode.F);
        Assert.True(sapling.gameObject.activeSelf);
        Wait(planter.itemProduceDuration + 1);
        Assert.True(planter.IsChoppableReadyForCollect);
        Assert.Equal(planter.transform, planter._choppable.transform.parent);
        Assert.False(sapling.gameObject.activeSelf);
    }
}
