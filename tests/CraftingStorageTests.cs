using System.Linq;
using UnityEngine;
using Xunit;

// Chests: F asks the server to open the chest; closing sends what changed, which the
// server keeps for everyone.
public class CraftingChestTests : GameTest
{
    static GameObject RenamePanel => CraftingWorld.Field<GameObject>(Global.code.uiCombat, "renamePenal");

    // The chest's blueprint, read with a right click in the bag, then the chest built from 4 planks.
    static ChestStorage BuildChest()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(2010, 1);
        Fixtures.Run("key Tab", "click BagSlot0 right", "click UICombat.HideNewBlueprintHint", "key Escape");
        CraftingWorld.Give(CraftingWorld.Plank, 4);
        return CraftingWorld.Build<ChestStorage>(BuildType.O_Furniture, CraftingWorld.StorageChest);
    }

    [Fact]
    public void ChestKeepsWhatThePlayerLeftInIt()
    {
        var chest = BuildChest();
        CraftingWorld.Give(CraftingWorld.Log, 3);

        Fixtures.Run("hold F 0.3");
        Assert.True(Global.code.uiInventory.gameObject.activeSelf);
        Fixtures.Run("click BagSlot0", "key Tab", "wait 0.1");
        Assert.False(Global.code.uiInventory.gameObject.activeSelf);

        var saved = chest.ItemsNetworkStructArray.Get(0);
        Assert.Equal(CraftingWorld.Log, saved.ItemID);
        Assert.Equal(3, saved.Amount);
        Assert.Equal(0, CraftingWorld.Count(CraftingWorld.Log));
        Fixtures.Run("hold F 0.3");
        Assert.Equal(3, chest.Storage.GetItemAmountByID(CraftingWorld.Log));
        Fixtures.Run("key E");
        Assert.Equal(3, CraftingWorld.Count(CraftingWorld.Log));
    }

    // A loot chest rolls its loot the first time it is opened, and only then; emptied, it is done with and put away.
    [Fact]
    public void LootChestRollsItsLootOnce()
    {
        CraftingWorld.EnterWorld();
        var chest = new GameObject("Crate", typeof(Storage), typeof(Interaction), typeof(Chest)).GetComponent<Chest>();
        chest.transform.position = Vector3.forward * 2;
        chest.PossibleItems.Add(new PossibleItem { item = RM.code.ItemDictionary[CraftingWorld.Log].transform, minCount = 2, maxCount = 2 });
        var storage = chest.GetComponent<Storage>();
        Fixtures.Run("wait 5");

        Fixtures.Run("hold F 0.3");
        Assert.True(Global.code.uiInventory.gameObject.activeSelf);
        Assert.Equal(2, storage.GetItemAmountByID(CraftingWorld.Log));
        Fixtures.Run("key Tab", "wait 0.1", "hold F 0.3");
        Assert.Equal(2, storage.GetItemAmountByID(CraftingWorld.Log));

        Assert.True(Global.code.uiInventory.gameObject.activeSelf);
        Fixtures.Run("key E");
        Assert.False(Global.code.uiInventory.gameObject.activeSelf);
        Assert.Equal(2, CraftingWorld.Count(CraftingWorld.Log));
        Fixtures.Run("key Tab");
        Assert.False(chest.GetComponent<Interaction>().enabled);
        Fixtures.Run("wait 0.2");
        Assert.False(chest.gameObject.activeSelf);
    }

    // C on a chest opens the rename box; confirming names the chest for everyone.
    [Fact]
    public void ChestTakesTheNameTypedForIt()
    {
        var chest = BuildChest();

        Fixtures.Run("key C");
        Assert.True(RenamePanel.activeSelf);
        Fixtures.Run("type UICombat.inputField Logs", "click UICombat.renameConfirmBtn");

        Assert.Equal("Logs", chest.ChestName.Value);
        Assert.False(RenamePanel.activeSelf);
    }
}


// Trade: F on a trader restocks and opens the trade screen; clicks move one unit to the offer sides; the
// trader asks twice its goods' worth plus 5, and Deal swaps the offers.
public class CraftingTradeTests : GameTest
{
    static Trader EnterWithTrader()
    {
        CraftingWorld.EnterWorld();
        var trader = new GameObject("Trader", typeof(Storage), typeof(Interaction), typeof(NPC), typeof(Trader)).GetComponent<Trader>();
        trader.transform.position = Vector3.forward * 2;
        trader.PossibleItems.Add(new PossibleItem { item = RM.code.ItemDictionary[CraftingWorld.Beam].transform, minCount = 1, maxCount = 1 });
        Fixtures.Run("wait 5");
        return trader;
    }

    // The trader's first good into the left offer, and logs from the bag's first slot into the right one.
    static void Offer(int logs)
    {
        Fixtures.Run("click traderItemIconGroup0");
        for (int i = 0; i < logs; i++)
        {
            Fixtures.Run("click backpackItemIconGroup0");
        }
    }

    // Logs are worth 2 each; one beam costs 2 x 2 + 5 = 9. Deal swaps the offers only once they are enough.
    [Theory]
    [InlineData(2, "I need more than that.", 0)]
    [InlineData(5, "Fine, we can have a deal.", 1)]
    public void TraderWantsTwiceTheWorthPlusFiveAndDealSwapsTheOffers(int logsOffered, string dialog, int beams)
    {
        EnterWithTrader();
        CraftingWorld.Give(CraftingWorld.Log, 6);
        Fixtures.Run("hold F 0.3");
        var ui = Global.code.uiTrading;
        Assert.True(ui.gameObject.activeSelf);

        Offer(logsOffered);
        Assert.Equal(dialog, ui.txtTraderDialog.text);
        Fixtures.Run("click UITrading.buttonDeal");

        Assert.Equal(beams, CraftingWorld.Count(CraftingWorld.Beam));
        Assert.Equal(6 - logsOffered, CraftingWorld.Count(CraftingWorld.Log));
    }

    // Planks are worth 1 each (a craft makes 2): 9 of them for the beam balance out exactly, and Escape
    // still gives each side its offer back.
    [Fact]
    public void ClosingTheTradeGivesBackTheOffers()
    {
        var trader = EnterWithTrader();
        CraftingWorld.Give(CraftingWorld.Plank, 9);
        Fixtures.Run("hold F 0.3");
        var ui = Global.code.uiTrading;

        Offer(9);
        Assert.Equal("Fine, we can have a deal.", ui.txtTraderDialog.text);
        Fixtures.Run("key Escape");

        Assert.False(ui.gameObject.activeSelf);
        Assert.Equal(9, CraftingWorld.Count(CraftingWorld.Plank));
        Assert.Equal(9, Object.FindObjectsOfType<Item>(true).Where(i => i.ItemID == CraftingWorld.Plank).Sum(i => i.Amount));
        Assert.Equal(1, trader.storage.GetItemAmountByID(CraftingWorld.Beam));
        Assert.All(ui.tradingStorageLeft.Items.Concat(ui.tradingStorageRight.Items), i => Assert.True(i == null));
    }
}

// Gathering: F on a collectable (driftwood here) rolls its drops into the bag and takes it out of the world.
public class CraftingGatherTests : GameTest
{
    [Fact]
    public void CollectingDriftwoodPutsLogsInTheBag()
    {
        CraftingWorld.EnterWorld();
        var prefab = EngineHost.CreatePrefab("Driftwood", typeof(Fusion.NetworkObject), typeof(Interaction), typeof(Collectable));
        var drops = new System.Collections.Generic.List<PossibleItem> { new PossibleItem { item = RM.code.ItemDictionary[CraftingWorld.Log].transform, minCount = 2, maxCount = 2 } };
        EngineHost.SetField(prefab.GetComponent<Collectable>(), "possibleItems", drops);
        var runner = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
        var driftwood = runner.Spawn(prefab, Global.code.Player.transform.position + Vector3.forward).GetComponent<Collectable>();
        Fixtures.Run("wait 5");

        Fixtures.Run("hold F 0.3");
        Assert.Equal(2, CraftingWorld.Count(CraftingWorld.Log));
        Assert.True(driftwood == null);
    }

    // A shelf searched for 2 s (left standing once searched) is counted among the world's taken objects after
    // the full time, even when none of its drops is rolled.
    [Fact]
    public void SearchFinishesTheObjectWhenNothingDrops()
    {
        CraftingWorld.EnterWorld();
        var shelf = new GameObject("Shelf", typeof(Interaction), typeof(CollectableContinuingInteraction)).GetComponent<CollectableContinuingInteraction>();
        shelf.transform.position = Vector3.forward * 2;
        shelf.GetComponent<Interaction>().InteractionTime = 2;
        shelf.dontExplode = true;
        shelf.possibleItems.Add(new PossibleItem { item = RM.code.ItemDictionary[CraftingWorld.Log].transform, minCount = 1, maxCount = 1, probability = 0 });
        Fixtures.Run("wait 5");

        Fixtures.Run("hold F 2.5");
        Assert.Equal(0, CraftingWorld.Count(CraftingWorld.Log));
        Assert.Contains(ES3Internal.ES3ReferenceMgrBase.Current.Get(shelf.transform), Mainframe.code.M_GlobalData.DestroyObjects);
    }
}

// The blueprint book lists every blueprint; a learned one shows what it unlocks, and its recipes open up.
public class CraftingBlueprintTests : GameTest
{
    [Fact]
    public void LearnedBlueprintShowsItsUnlocksInTheBook()
    {
        CraftingWorld.EnterWorld();
        var book = Global.code.uiBlueprints;
        var chest = RM.code.AllBuildingDic[CraftingWorld.StorageChest].M_Craftable;
        const int chestBlueprint = 2010;

        Fixtures.Run("key Tab", "click UIMain.ButtonBlueprints");
        Assert.True(book.gameObject.activeSelf);
        Assert.DoesNotContain(book.Available, b => b.GetComponent<Item>().ItemID == chestBlueprint);
        Assert.True(book.NullPenal.activeSelf);
        Assert.False(chest.IsAvailable());

        // The blueprint from the cheat panel, read with a right click on it in the bag.
        Fixtures.Run("key Escape", "wait 0.1");
        CraftingWorld.Give(chestBlueprint, 1);
        Fixtures.Run("key Tab", "click BagSlot0 right");
        Assert.True(Global.code.uiCombat.NewBlueprintPanel.activeSelf);
        Fixtures.Run("click UICombat.HideNewBlueprintHint", "click UIMain.ButtonBlueprints", "wait 0.1");

        Assert.Contains(book.Available, b => b.GetComponent<Item>().ItemID == chestBlueprint);
        var shown = book.UnlockItemsRoot.GetComponentsInChildren<ShowBtn>().Select(s => s.buildingPiece).ToList();
        Assert.Contains(chest.GetComponent<BuildingPiece>(), shown);
        Assert.True(chest.IsAvailable());
    }
}

// A material store (a log pile holding 6): F puts up to 5 logs in per press, C takes up to 5 back.
public class CraftingMaterialStorageTests : GameTest
{
    [Fact]
    public void LogPileTakesFiveAPressUpToItsSize()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Plank, 2);
        var pile = CraftingWorld.Build<MaterialStorage>(BuildType.O_Furniture, 3005);
        CraftingWorld.Give(CraftingWorld.Log, 7);

        Fixtures.Run("hold F 0.3");
        Assert.Equal(5, pile.MaterialCount);
        Fixtures.Run("hold F 0.3");
        Assert.Equal(6, pile.MaterialCount);
        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Log));

        Fixtures.Run("key C");
        Assert.Equal(1, pile.MaterialCount);
        Assert.Equal(6, CraftingWorld.Count(CraftingWorld.Log));
    }
}
