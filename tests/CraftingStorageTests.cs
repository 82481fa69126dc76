using System.Linq;
using UnityEngine;
using Xunit;

// Chests: F asks the server to open the chest; closing sends what changed, which the
// server keeps for everyone.
public class CraftingChestTests : GameTest
{
    [Fact]
    public void ChestKeepsWhatThePlayerLeftInIt()
    {
        CraftingWorld.EnterWorld();
        var chest = CraftingWorld.Spawn<ChestStorage>("Buildings/Crafting/StorageChest");

        CraftingWorld.Interact(chest);
        Assert.True(Global.code.uiInventory.gameObject.activeSelf);
        var log = Utility.Instantiate(RM.code.ItemDictionary[CraftingWorld.Log]);
        log.Amount = 3;
        chest.Storage.AddItem(log);
        Player.Execute("key Tab");
        Assert.False(Global.code.uiInventory.gameObject.activeSelf);

        var saved = chest.ItemsNetworkStructArray.Get(0);
        Assert.Equal(CraftingWorld.Log, saved.ItemID);
        Assert.Equal(3, saved.Amount);
        CraftingWorld.Interact(chest);
        Assert.Equal(3, chest.Storage.GetItemAmountByID(CraftingWorld.Log));
    }

    // A loot chest rolls its loot the first time it is opened, and only then; emptied, it is done with.
    [Fact]
    public void LootChestRollsItsLootOnce()
    {
        CraftingWorld.EnterWorld();
        var chest = new GameObject("Crate", typeof(Storage), typeof(Interaction), typeof(Chest)).GetComponent<Chest>();
        chest.PossibleItems.Add(new PossibleItem { item = RM.code.ItemDictionary[CraftingWorld.Log].transform, minCount = 2, maxCount = 2 });
        var storage = chest.GetComponent<Storage>();

        CraftingWorld.Interact(chest);
        Assert.True(Global.code.uiInventory.gameObject.activeSelf);
        Assert.Equal(2, storage.GetItemAmountByID(CraftingWorld.Log));
        Player.Execute("key Tab");
        CraftingWorld.Interact(chest);
        Assert.Equal(2, storage.GetItemAmountByID(CraftingWorld.Log));

        storage.RemoveAndDestroyAllItems(true);
        Player.Execute("key Tab");
        Assert.False(chest.GetComponent<Interaction>().enabled);
    }

    // C on a chest opens the rename box; confirming names the chest for everyone.
    [Fact]
    public void ChestTakesTheNameTypedForIt()
    {
        CraftingWorld.EnterWorld();
        var chest = CraftingWorld.Spawn<ChestStorage>("Buildings/Crafting/StorageChest");

        chest.RenameChest();
        Assert.True(CraftingWorld.Field<GameObject>(Global.code.uiCombat, "renamePenal").activeSelf);
        Player.Execute("type UICombat.inputField Logs");
        Player.Click("UICombat.renameConfirmBtn");

        Assert.Equal("Logs", chest.ChestName.Value);
        Assert.False(CraftingWorld.Field<GameObject>(Global.code.uiCombat, "renamePenal").activeSelf);
    }
}


// Trade: F on a trader restocks and opens the trade screen; clicks move one unit to the offer sides; the
// trader asks twice its goods' worth plus 5, and Deal swaps the offers.
public class CraftingTradeTests : GameTest
{
    static Trader EnterWithTrader()
    {
        CraftingWorld.EnterWorld();
        var ui = Global.code.uiTrading;
        ui.tradingStorageLeft = Scenes.Child<TradingStorage>(ui, "tradingStorageLeft");
        ui.tradingStorageRight = Scenes.Child<TradingStorage>(ui, "tradingStorageRight");
        foreach (var group in new[] { ui.traderItemIconGroup, ui.backpackItemIconGroup, ui.tradingLeftSlotGroup, ui.tradingRightSlotGroup })
        {
            for (int i = 0; i < 3; i++)
            {
                var slot = Scenes.Child<TradingSlot>(group, "slot" + i);
                Placeholders.Fill(slot, 2);
            }
        }
        var trader = new GameObject("Trader", typeof(Storage), typeof(Interaction), typeof(NPC), typeof(Trader)).GetComponent<Trader>();
        trader.PossibleItems.Add(new PossibleItem { item = RM.code.ItemDictionary[CraftingWorld.Beam].transform, minCount = 1, maxCount = 1 });
        Player.Run(0.1f);
        return trader;
    }

    static TradingSlot Slot(Transform group, int index) => group.GetChild(index).GetComponent<TradingSlot>();

    // Logs are worth 2 each; one beam costs 2 x 2 + 5 = 9.
    [Theory]
    [InlineData(2, "I need more than that.", false)]
    [InlineData(5, "Fine, we can have a deal.", true)]
    public void TraderWantsTwiceTheWorthPlusFive(int logsOffered, string dialog, bool canDeal)
    {
        var trader = EnterWithTrader();
        CraftingWorld.Give(CraftingWorld.Log, 6);
        CraftingWorld.Interact(trader);
        var ui = Global.code.uiTrading;
        Assert.True(ui.gameObject.activeSelf);

        Slot(ui.traderItemIconGroup, 0).MouseClick();
        for (int i = 0; i < logsOffered; i++)
        {
            Slot(ui.backpackItemIconGroup, 0).MouseClick();
        }

        Assert.Equal(dialog, ui.txtTraderDialog.text);
        Assert.Equal(canDeal, ui.buttonDeal.interactable);
        Assert.Equal(6 - logsOffered, CraftingWorld.Count(CraftingWorld.Log));
    }

    [Fact]
    public void DealSwapsTheOffers()
    {
        var trader = EnterWithTrader();
        CraftingWorld.Give(CraftingWorld.Log, 6);
        CraftingWorld.Interact(trader);
        var ui = Global.code.uiTrading;
        Slot(ui.traderItemIconGroup, 0).MouseClick();
        for (int i = 0; i < 5; i++)
        {
            Slot(ui.backpackItemIconGroup, 0).MouseClick();
        }

        ui.ButtonDeal();

        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Beam));
        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Log));
        Assert.Equal(0, trader.storage.GetItemAmountByID(CraftingWorld.Beam));
        Assert.Equal("Let's trade.", ui.txtTraderDialog.text);
    }

    // What a unit is worth follows its price level, for the dearest levels too.
    [Theory]
    [InlineData(PriceLevel.twohundred, 200f)]
    [InlineData(PriceLevel.threehundred, 300f)]
    public void ItemIsWorthItsPriceLevel(PriceLevel level, float worth)
    {
        CraftingWorld.EnterWorld();
        var beam = Utility.Instantiate(RM.code.ItemDictionary[CraftingWorld.Beam]);
        beam.priceLevel = level;
        Assert.Equal(worth, beam.GetPrice());
    }
}

// Gathering: F on a collectable (driftwood here) rolls its drops into the bag and takes it out of the world.
public class CraftingGatherTests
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

        CraftingWorld.Interact(driftwood);
        Assert.Equal(2, CraftingWorld.Count(CraftingWorld.Log));
        Assert.True(driftwood == null);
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
        book.BlueprintBtnPre = CraftingWorld.Prefab<BlueprintBtn>("BlueprintBtnPre", typeof(UnityEngine.UI.Button));
        book.UnlockItemSeed = CraftingWorld.Prefab<ShowBtn>("UnlockItemSeed");
        var chest = RM.code.AllBuildingDic[CraftingWorld.StorageChest].M_Craftable;
        const int chestBlueprint = 2010;

        book.Open();
        Assert.DoesNotContain(book.Available, b => b.GetComponent<Item>().ItemID == chestBlueprint);
        Assert.True(book.NullPenal.activeSelf);
        Assert.False(chest.IsAvailable());

        Mainframe.code.M_GlobalData.AddLearnedBlueprint(chestBlueprint);
        book.Open();
        Player.Run(0.1f);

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
        var pile = CraftingWorld.Spawn<MaterialStorage>("Buildings/Crafting/LogPile");
        CraftingWorld.Give(CraftingWorld.Log, 7);

        CraftingWorld.Interact(pile);
        Assert.Equal(5, pile.MaterialCount);
        CraftingWorld.Interact(pile);
        Assert.Equal(6, pile.MaterialCount);
        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Log));

        pile.TakeMaterial();
        Assert.Equal(1, pile.MaterialCount);
        Assert.Equal(6, CraftingWorld.Count(CraftingWorld.Log));
    }
}
