/*
 * Tests of the player's inventory and survival rules. Each test enters a fresh single-player world
 * through Fixtures.EnterWorld, then either drives the game by typed lines (keys, clicks, drags,
 * waits) or calls the storage and player methods directly. Items are made from
 * RM.code.ItemDictionary by the ID constants, or given through the cheat panel by name. Bag,
 * StackOf and the slot helpers read the state back. Time moves through Player.Run or wait lines,
 * so drains, regeneration and countdowns are checked as a rate times the seconds run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The player's core jobs: focus and pick up, the bag (storage), using, wearing, surviving, dying and sleeping.
public class PlayerTests : GameTest
{
    /// <summary>
    /// Item IDs as keys of RM.code.ItemDictionary.
    /// </summary>
    const int Plank = 2002, CannedFood = 5101, Jacket = 5102, Backpack = 5103, Bandage = 5104, Watch = 5105;

    static PlayerCharacter Enter()
    {
        Fixtures.EnterWorld();
        return Global.code.Player;
    }

    static Item NewItem(int id, int amount = 1)
    {
        // A new instance of the dictionary's item, with the amount set on it, so the tests choose
        // stack sizes freely.
        var item = Utility.Instantiate(RM.code.ItemDictionary[id]);
        item.Amount = amount;
        return item;
    }

    /// <summary>
    /// The most that one slot holds of this item; canned food is 5, and the stack tests rely on
    /// that.
    /// </summary>
    static int StackOf(int id) => RM.code.ItemDictionary[id].stackAmount;

    static Storage Bag => Global.code.Player.playerStorage;

    // A world item lying where the player looks, as the level places one (an Item with an Interaction).
    static Item LayInView(int id, int amount, float distance = 1.5f)
    {
        // The ocean renderer's view camera gives the player's eye point and facing.
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        var item = NewItem(id, amount);
        // A negative distance puts the item behind the camera, and 5 m puts it past reach; both
        // appear in the focus test.
        item.transform.position = cam.position + cam.forward * distance;
        // The Interaction component is what lets the player focus the item and pick it up.
        item.gameObject.AddComponent<Interaction>();
        return item;
    }

    // ---- focus, interact, pick up ----

    [Theory]
    [InlineData(-1.5f)]
    [InlineData(5f)]
    public void AnItemBehindThePlayerOrOutOfReachIsNotFocused(float distanceAhead)
    {
        var player = Enter();
        LayInView(Plank, 3, distanceAhead);

        // A fifth of a second gives the focus check time to run.
        Player.Run(0.2f);

        Assert.Null(player.FocusedInteraction);
    }

    [Fact]
    public void HoldingFOnAFocusedPlankPutsItInTheBagAndTakesItFromTheWorld()
    {
        Enter();
        var plank = LayInView(Plank, 3);
        Player.Run(0.2f);

        Fixtures.Run("hold F 0.3");

        Assert.Equal(3, Bag.GetItemAmountByID(Plank));
        // The picked-up world item is destroyed, and Unity's bool conversion then reads false.
        Assert.False(plank);
    }

    [Theory]
    // food already in the last slot (the rest hold jackets), food picked up → food in the bag, food dropped
    [InlineData(0, 2, 0, 2)]
    [InlineData(4, 3, 5, 2)]
    public void WithAFullBagWhatDoesNotFitFallsBackIntoTheWorld(int held, int picked, int inBag, int dropped)
    {
        Enter();
        // Every bag slot is filled with a jacket. When held is above 0, the last slot gets that
        // much canned food instead.
        for (var i = 0; i < Bag.MaxItemsAmount; i++)
        {
            Bag.AddItemToIndex(held > 0 && i == Bag.MaxItemsAmount - 1 ? NewItem(CannedFood, held) : NewItem(Jacket), i);
        }
        LayInView(CannedFood, picked);
        Player.Run(0.2f);

        // First case: no food stack is open, so both cans are dropped. Second case: the stack of 4
        // takes 1 to reach 5, and the other 2 are dropped.
        Fixtures.Run("hold F 0.3");

        Assert.Equal(inBag, Bag.GetItemAmountByID(CannedFood));
        // What does not fit becomes a single discarded world item carrying the ID and the
        // left-over amount.
        var thrown = Assert.Single(Mainframe.code.M_GlobalData.AllDiscardedItems);
        Assert.Equal(CannedFood, thrown.ItemDataNetworkStruct.ItemID);
        Assert.Equal(dropped, thrown.ItemDataNetworkStruct.Amount);
    }

    // ---- storage core ----

    [Theory]
    // amount already in slot 0, amount added → amounts per slot afterwards
    [InlineData(4, 3, new[] { 5, 2 })]
    [InlineData(0, 12, new[] { 5, 5, 2 })]
    public void AddItemFillsTheOpenStackThenEmptySlots(int before, int added, int[] expected)
    {
        Enter();
        // The expected splits below depend on this stack size of 5.
        Assert.Equal(5, StackOf(CannedFood));
        if (before > 0)
        {
            Bag.AddItem(NewItem(CannedFood, before));
        }

        // 4 + 3 fills slot 0 to 5 and puts 2 in the next slot. 0 + 12 gives 5, 5 and 2 over three
        // slots.
        Bag.AddItem(NewItem(CannedFood, added));

        Assert.Equal(expected, Bag.Items.Where(i => i).Select(i => i.Amount).ToArray());
    }

    [Fact]
    public void AddItemWithPlaceInEmptySlotLeavesTheOpenStackAlone()
    {
        Enter();
        Bag.AddItem(NewItem(Plank, 3));

        // With placeInEmptySlot the 2 planks go to a fresh slot, even though the stack of 3 has
        // room.
        Bag.AddItem(NewItem(Plank, 2), placeInEmptySlot: true);

        Assert.Equal(new[] { 3, 2 }, Bag.Items.Where(i => i).Select(i => i.Amount).ToArray());
    }

    [Theory]
    // stacks in the bag, amount asked for → amount taken, amount left
    [InlineData(new[] { 5, 3 }, 6, 6, 2)]
    [InlineData(new[] { 2 }, 4, 2, 0)]
    public void ConsumeItemTakesFromTheStacksInTurnAndFreesEmptiedSlots(int[] stacks, int asked, int taken, int left)
    {
        Enter();
        for (var i = 0; i < stacks.Length; i++)
        {
            Bag.AddItemToIndex(NewItem(CannedFood, stacks[i]), i);
        }

        // Stacks 5 and 3, asking for 6: all 5 come from slot 0 and 1 from slot 1, leaving 2. A
        // stack of 2 asked for 4 gives only 2, and the return value is the amount actually taken.
        Assert.Equal(taken, Bag.ConsumeItem(CannedFood, asked));

        Assert.Equal(left, Bag.GetItemAmountByID(CannedFood));
        // Slot 0 is emptied in both cases, so an emptied stack frees its slot.
        Assert.Null(Bag.GetItemAtIndex(0));
    }

    [Fact]
    public void SortMergesPartStacksAndOrdersTheSlots()
    {
        Enter();
        Bag.AddItemToIndex(NewItem(CannedFood, 2), 3);
        Bag.AddItemToIndex(NewItem(Plank, 1), 5);
        Bag.AddItemToIndex(NewItem(CannedFood, 2), 7);
        Fixtures.Run("key Tab");

        // Sorting merges the two cans of 2 into one stack of 4 and moves both kinds to slots 0 and
        // 1.
        Fixtures.Run("click UIInventory.ButtonSort");

        var held = Bag.Items.Where(i => i).ToList();
        Assert.Equal(2, held.Count);
        Assert.Equal(4, Bag.GetItemAmountByID(CannedFood));
        Assert.Equal(new[] { 0, 1 }, held.Select(i => i.SlotIndex).ToArray());
        // Each item moved by the sort still records the bag as its storage.
        Assert.All(held, i => Assert.Same(Bag, i.StorageBelongTo));
    }

    [Fact]
    public void TheBagAndTheWornJacketComeBackFromThePlayersSaveFile()
    {
        var player = Enter();
        Bag.AddItemToIndex(NewItem(Plank, 7), 2);
        var food = NewItem(CannedFood, 3);
        food.Condition = 40;
        Bag.AddItemToIndex(food, 4);
        player.TryEquipItem(NewItem(Jacket), PlayerEquipmentSlotType.Clothes);

        // The bag and the clothes slot are written to the player's save.
        Mainframe.code.SaveManager.SavePlayer();
        // Both are cleared, so whatever comes back can only come from the save file.
        Bag.RemoveAndDestroyAllItems(true);
        player.UnequipItemSlot(PlayerEquipmentSlotType.Clothes);
        Assert.True(Mainframe.code.SaveManager.TryLoadPlayerData(out var saved));
        // Equipment is applied before the inventory.
        Global.code.PlayerSaveDataManager.ApplyPlayerEquipments(saved.playerEquipmentData);
        Global.code.PlayerSaveDataManager.ApplyPlayerInventory(saved.inventoryStorageSaveData);

        Assert.Equal(Plank, Bag.GetItemAtIndex(2).ItemID);
        Assert.Equal(7, Bag.GetItemAtIndex(2).Amount);
        Assert.Equal(3, Bag.GetItemAtIndex(4).Amount);
        // Per-slot state survives the round trip: slot index, amount and condition.
        Assert.Equal(40, Bag.GetItemAtIndex(4).Condition);
        Assert.Null(Bag.GetItemAtIndex(0));
        Assert.Equal(Jacket, player.clothes.ItemID);
        // The jacket's body defence is 4 once it is worn again.
        Assert.Equal(4, player.DefenceBody);
    }

    [Fact]
    public void AQuestItemIsSwallowedAndAnnounced()
    {
        Enter();
        QuestItem announced = null;
        // The handler keeps the quest item that the game announces.
        Global.code.EventChannelManager.ObtainQuestItemEventChannel.OnObtainQuestItem += q => announced = q;

        Fixtures.Run(Fixtures.GiveItem("Letter"));

        // The letter never takes a bag slot.
        Assert.True(Bag.IsEmpty());
        Assert.Equal("Letter", announced.QuestItemID);
    }


    // ---- inventory screen (the slots are named BagSlot0.., ChestSlot0.., QuickSlot0..) ----

    static UIInventoryStorageSlot BagSlot(int index) =>
        ((Transform)Field(Global.code.uiInventory, "backpackSlotsGroupRoot")).GetChild(index).GetComponent<UIInventoryStorageSlot>();

    /// <summary>
    /// The amount label drawn in a bag slot, such as "x2".
    /// </summary>
    static string AmountShown(int index) => ((TMPro.TextMeshProUGUI)Field(BagSlot(index), "tmpAmount")).text;

    /// <summary>
    /// Finds a field by name on the target's class or any base class, of any access level, and
    /// returns its value, or null when no class declares it. The walk up the base types is needed
    /// because GetField does not return private fields declared on base classes.
    /// </summary>
    static object Field(object target, string name)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null)
            {
                return f.GetValue(target);
            }
        }
        return null;
    }

    [Fact]
    public void TabOpensTheInventoryShowingTheBag()
    {
        Enter();
        Fixtures.Run(Fixtures.GiveItem("Canned Food"));
        Fixtures.Run(Fixtures.GiveItem("Canned Food"));

        Fixtures.Run("key Tab", "wait 0.1");

        Assert.True(Global.code.uiInventory.gameObject.activeSelf);
        Assert.True(Global.code.OnGUI);
        // Two cans given one at a time share slot 0, shown as x2.
        Assert.Equal("x2", AmountShown(0));
        Assert.Same(Bag.GetItemAtIndex(0), BagSlot(0).Item);
        Assert.Null(BagSlot(1).Item);
        // The slot at index MaxItemsAmount is past the bag's size, so it is hidden.
        Assert.False(BagSlot(Bag.MaxItemsAmount).gameObject.activeSelf);
    }

    [Fact]
    public void DraggingAStackToAnEmptySlotMovesIt()
    {
        Enter();
        Fixtures.Run(Fixtures.GiveItem("Canned Food"));
        var food = Bag.GetItemAtIndex(0);

        Fixtures.Run("key Tab", "drag BagSlot0 BagSlot4");

        Assert.Null(Bag.GetItemAtIndex(0));
        Assert.Same(food, Bag.GetItemAtIndex(4));
        // The moved item also records its new slot index.
        Assert.Equal(4, food.SlotIndex);
        Assert.Equal("x1", AmountShown(4));
    }

    [Fact]
    public void DraggingOntoTheSameKindTopsUpTheStackAndKeepsTheRest()
    {
        Enter();
        Bag.AddItemToIndex(NewItem(CannedFood, 4), 0);
        Bag.AddItemToIndex(NewItem(CannedFood, 3), 1);

        // The dragged stack of 4 tops up the stack of 3 to its cap of 5, and the other 2 stay
        // behind in slot 0.
        Fixtures.Run("key Tab", "drag BagSlot0 BagSlot1");

        Assert.Equal(2, Bag.GetItemAtIndex(0).Amount);
        Assert.Equal(5, Bag.GetItemAtIndex(1).Amount);
    }

    [Fact]
    public void DraggingOntoAnotherKindSwapsTheSlots()
    {
        Enter();
        var planks = NewItem(Plank, 7);
        var food = NewItem(CannedFood, 2);
        Bag.AddItemToIndex(planks, 0);
        Bag.AddItemToIndex(food, 1);

        Fixtures.Run("key Tab", "drag BagSlot0 BagSlot1");

        Assert.Same(food, Bag.GetItemAtIndex(0));
        Assert.Same(planks, Bag.GetItemAtIndex(1));
        Assert.Equal(0, food.SlotIndex);
    }

    [Fact]
    public void ABatteryDraggedOntoTheDetectorGoesInAndTheSeparateZoneTakesItOut()
    {
        Enter();
        Fixtures.Run(Fixtures.GiveItem("Metal Detector"));
        Fixtures.Run(Fixtures.GiveItem("Battery"));
        var detector = Bag.GetItemAtIndex(0).GetComponent<ICombineWithItem>();

        // Dragging the battery onto the detector takes it out of the bag and into the detector.
        Fixtures.Run("key Tab", "drag BagSlot1 BagSlot0");
        Assert.True(detector.IsCombinedWithItem);
        Assert.Null(Bag.GetItemAtIndex(1));
        // Dropping the detector on the separate area takes the battery out again, into the first
        // free slot, which is slot 1.
        Fixtures.Run("drag BagSlot0 separateCombinedItemDropArea");

        Assert.False(detector.IsCombinedWithItem);
        Assert.Equal(RM.code.Battery.ItemID, Bag.GetItemAtIndex(1).ItemID);
    }

    [Fact]
    public void ADiscardedStackFallsIntoTheWorldAndFTakesItBack()
    {
        Enter();
        Fixtures.Run(Fixtures.GiveItem("Wood Plank"));
        Fixtures.Run(Fixtures.GiveItem("Wood Plank"));

        // The two planks share one stack, so the discard drops a single world item of 2 and the
        // bag is left empty.
        Fixtures.Run("key Tab", "drag BagSlot0 discardZone", "key Tab", "wait 0.2");
        Assert.True(Bag.IsEmpty());
        var dropped = Assert.Single(Mainframe.code.M_GlobalData.AllDiscardedItems);
        Assert.Equal(2, dropped.ItemDataNetworkStruct.Amount);
        // The dropped stack lands in view, where it becomes the player's focused interaction.
        Assert.Same(dropped.GetComponent<Interaction>(), Global.code.Player.FocusedInteraction);
        Fixtures.Run("hold F 0.3");

        Assert.Equal(2, Bag.GetItemAmountByID(Plank));
        // Picking it up also takes it out of the list of discarded items.
        Assert.Empty(Mainframe.code.M_GlobalData.AllDiscardedItems);
        Assert.False(dropped);
    }

    [Fact]
    public void SplittingAStackPutsThePartInAnEmptySlot()
    {
        Enter();
        Bag.AddItemToIndex(NewItem(Plank, 10), 0);
        // The jacket fills slot 1, so the split part goes to slot 2, the first empty one.
        Bag.AddItemToIndex(NewItem(Jacket), 1);

        // The slider asks for 3 of the 10 planks, which leaves 7 in slot 0.
        Fixtures.Run("key Tab", "drag BagSlot0 ShowSplitPenalBtn", "set UIInventory.SplitSlider 3", "click UIInventory.SplitBtn");

        Assert.Equal(7, Bag.GetItemAtIndex(0).Amount);
        Assert.Equal(3, Bag.GetItemAtIndex(2).Amount);
        Assert.Equal(Plank, Bag.GetItemAtIndex(2).ItemID);
    }

    [Fact]
    public void DraggingAJacketOntoTheClothesSlotWearsItAndToAnEmptyBagSlotTakesItOff()
    {
        var player = Enter();
        Fixtures.Run(Fixtures.GiveItem("Jacket"));
        var jacket = Bag.GetItemAtIndex(0);

        Fixtures.Run("key Tab", "drag BagSlot0 clothesSlot");
        Assert.Same(jacket, player.clothes);
        Assert.Null(Bag.GetItemAtIndex(0));
        // A worn jacket is parented to the player.
        Assert.Same(player.transform, jacket.transform.parent);
        Assert.Equal(4, player.DefenceBody);
        // The jacket gives 4 body defence and 10 cold armour.
        Assert.Equal(10, player.ColdArmor);
        Fixtures.Run("drag clothesSlot BagSlot3");

        Assert.Null(player.clothes);
        Assert.Same(jacket, Bag.GetItemAtIndex(3));
        Assert.Equal(0, player.DefenceBody);
        // Taking it off sets the defence back to 0, and the HUD icon empties with it.
        Assert.Equal(0, Global.code.uiCombat.DefenceBodyIcon.fillAmount);
    }

    [Fact]
    public void DraggingAnotherJacketOntoTheWornOneSwapsThem()
    {
        var player = Enter();
        var worn = NewItem(Jacket);
        var spare = NewItem(Jacket);
        spare.Condition = 50;
        Bag.AddItemToIndex(worn, 0);
        Bag.AddItemToIndex(spare, 1);

        Fixtures.Run("key Tab", "drag BagSlot0 clothesSlot", "drag BagSlot1 clothesSlot");

        Assert.Same(spare, player.clothes);
        Assert.Same(worn, Bag.Items.Single(i => i));
        // The spare at condition 50 gives about 2 defence, half of a new jacket's 4.
        Assert.Equal(2, player.DefenceBody, 2);
    }

    [Fact]
    public void AClickMovesAnItemFromTheBagIntoAnOpenLootChestAndBack()
    {
        Enter();
        Fixtures.Run(Fixtures.GiveItem("Wood Plank"));
        var planks = Bag.GetItemAtIndex(0);
        // A loot chest as the level places it, in front of the player.
        var chest = new GameObject("Chest", typeof(Storage), typeof(Chest), typeof(Interaction));
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        chest.transform.position = cam.position + cam.forward * 1.5f;
        Fixtures.Run("wait 0.2", "hold F 0.3");

        // With the chest open, a click on a bag slot moves that stack into the chest, and a click
        // on a chest slot moves it back.
        Fixtures.Run("click BagSlot0");
        Assert.True(Bag.IsEmpty());
        Assert.Same(planks, chest.GetComponent<Storage>().GetItemAtIndex(0));
        Fixtures.Run("click ChestSlot0");

        Assert.Same(planks, Bag.GetItemAtIndex(0));
    }

    // ---- use, wear ----

    [Fact]
    public void RightClickingFoodInTheBagEatsOne()
    {
        var player = Enter();
        player.Hunger = 20;
        player.Thirst = 50;
        Fixtures.Run(Fixtures.GiveItem("Canned Food"));
        Fixtures.Run(Fixtures.GiveItem("Canned Food"));

        Fixtures.Run("key Tab", "click BagSlot0 right");

        // One can raises hunger by 30 (20 to 50) and thirst by 10 (50 to 60).
        Assert.Equal(50, player.Hunger, 1);
        Assert.Equal(60, player.Thirst, 1);
        Assert.Equal(1, Bag.GetItemAmountByID(CannedFood));
        Assert.Equal("x1", AmountShown(0));
    }

    [Fact]
    public void DrinkingAWaterBottleQuenchesThirst()
    {
        var player = Enter();
        player.Thirst = 20;
        Fixtures.Run(Fixtures.GiveItem("Fresh Water Bottle"));

        Fixtures.Run("key Tab", "click BagSlot0 right");

        // A bottle raises thirst by 30 and is used up.
        Assert.Equal(50, player.Thirst, 1);
        Assert.True(Bag.IsEmpty());
    }

    // The inventory was never opened: its character preview is refreshed all the same.
    [Fact]
    public void PressingAQuickSlotKeyUsesWhatLiesInThatSlot()
    {
        var player = Enter();
        player.Hunger = 20;
        player.quickSlotStorage.AddItemToIndex(NewItem(CannedFood, 2), 2);

        // Alpha3 is the third quick slot, index 2; it uses one of its 2 cans.
        Fixtures.Run("key Alpha3", "wait 0.1");

        Assert.Equal(50, player.Hunger, 1);
        Assert.Equal(1, player.quickSlotStorage.GetItemAtIndex(2).Amount);
    }

    [Theory]
    [InlineData(0f, 1, 0f)]
    [InlineData(30f, 0, 10f)]
    public void ABandageIsOnlyUsedUpOnABleedingPlayer(float bleeding, int left, float stillBleeding)
    {
        var player = Enter();
        player.Bleeding = bleeding;
        Fixtures.Run(Fixtures.GiveItem("Bandage"));

        Fixtures.Run("key Tab", "click BagSlot0 right");

        // On a player who is not bleeding, the bandage stays in the bag. Bleeding 30 uses it and
        // drops to 10.
        Assert.Equal(left, Bag.GetItemAmountByID(Bandage));
        Assert.Equal(stillBleeding, player.Bleeding, 0);
    }

    [Fact]
    public void AFoodBuffRaisesHealthRegenerationOnlyWhileItLasts()
    {
        var player = Enter();
        var stew = NewItem(CannedFood, 1);
        // A buff of 3 s that adds 0.5 to the health recovery rate.
        stew.GetComponent<Food>().Buff = new Buff
        {
            Countdown = 3, localizedItemName = new UnityEngine.Localization.LocalizedString("Buffs", "Warm"), AdditionalHealthRecoveryRate = 0.5f,
        };
        Bag.AddItem(stew);

        player.UseItem(stew);
        // At 2.5 s the buff still holds. Two more seconds pass its 3 s, and it is removed along
        // with its rate.
        Player.Run(2.5f);
        Assert.Equal(0.5f, player.HealthRecoveryRate, 2);
        Player.Run(2);

        Assert.Empty(player.Buffs);
        Assert.Equal(0, player.HealthRecoveryRate, 2);
    }

    [Fact]
    public void ASecondWatchOfTheSameKindIsRefusedInTheOtherMiscSlots()
    {
        var player = Enter();
        Assert.True(player.TryEquipItem(NewItem(Watch), PlayerEquipmentSlotType.Misc1));
        var walk = FPSRigidBodyWalker.code.walkSpeed;

        // Misc3 refuses the second watch, and the walk speed shows that the first watch's effect
        // is not applied twice.
        Assert.False(player.TryEquipItem(NewItem(Watch), PlayerEquipmentSlotType.Misc3));

        Assert.Null(player.misc3);
        Assert.Equal(walk, FPSRigidBodyWalker.code.walkSpeed);
    }

    [Fact]
    public void ABackpackAddsBagSlotsAndTakingItOffDropsABagThatFGivesBack()
    {
        Enter();
        Fixtures.Run(Fixtures.GiveItem("Backpack"));
        Fixtures.Run("key Tab", "drag BagSlot0 backpackSlot", "wait 1.1");
        // The backpack takes the bag from 15 slots to 20, so slot 17 exists only while it is worn.
        Assert.Equal(20, Bag.MaxItemsAmount);
        Bag.AddItemToIndex(NewItem(Plank, 5), 17);

        Fixtures.Run("drag backpackSlot BagSlot0", "wait 1.1");
        Assert.Equal(15, Bag.MaxItemsAmount);
        // Taking it off drops to 15 slots, and the planks in slot 17 leave the bag for a dropped
        // bag in the world.
        Assert.Equal(0, Bag.GetItemAmountByID(Plank));
        var dropped = Assert.Single(Object.FindObjectsOfType<DroppedBag>());
        Assert.Equal(5, dropped.GetComponent<Storage>().GetItemAmountByID(Plank));
        // Holding F opens the dropped bag, and a click on its first slot moves the planks back.
        Fixtures.Run("key Tab", "wait 0.2", "hold F 0.3", "click ChestSlot0", "key Tab", "wait 0.1");

        Assert.Equal(5, Bag.GetItemAmountByID(Plank));
        Assert.False(dropped);
    }

    // ---- survival, damage, death ----

    [Theory]
    [InlineData(SurvivalDifficulty.Easy, 0.04f)]
    [InlineData(SurvivalDifficulty.Normal, 0.07f)]
    [InlineData(SurvivalDifficulty.Hard, 0.13f)]
    public void HungerAndThirstDrainByTheWorldsSurvivalDifficulty(SurvivalDifficulty difficulty, float perSecond)
    {
        var player = Enter();
        Mainframe.code.WorldManager.CurrentWorldSettingProfile.survivalDifficulty = difficulty;
        // The stats are worked out again so that the new difficulty sets the drain rates.
        player.CalculatePlayerStats();
        player.Hunger = player.Thirst = 80;

        Player.Run(10);

        // Ten seconds at 0.04, 0.07 or 0.13 a second take 0.4, 0.7 or 1.3 off 80.
        Assert.Equal(80 - 10 * perSecond, player.Hunger, 1);
        Assert.Equal(80 - 10 * perSecond, player.Thirst, 1);
        // The save data follows the live hunger value.
        Assert.Equal(player.Hunger, Mainframe.code.SaveManager.PlayerSaveData.playerStatusData.hunger);
    }

    [Theory]
    [InlineData(12, false, false, 100f)]
    [InlineData(22, false, false, 30f)]
    [InlineData(22, true, false, 40f)]
    [InlineData(12, false, true, 70f)]
    public void TheBodyWarmsTowardsTheHoursWarmthPlusClothingLessWetness(int hour, bool jacket, bool inTheSea, float target)
    {
        var player = Enter();
        if (!inTheSea)
        {
            // Up on dry land, two metres above the sea (the scene's view sits at sea level).
            Crest.OceanRenderer.Instance.ViewCamera.transform.position += Vector3.up * 2;
            // Wet is cleared, so only the hour and the clothing count.
            player.Wet = 0;
        }
        if (jacket)
        {
            player.TryEquipItem(NewItem(Jacket), PlayerEquipmentSlotType.Clothes);
        }
        EnviroSkyMgr.instance.SetTimeOfDay(hour);

        Player.Run(0.1f);

        // Noon on dry land gives 100 and 22:00 gives 30. The jacket's cold armour adds 10, for 40.
        // At noon in the sea, wetness brings the target down to 70.
        Assert.Equal(target, player.TargetBodyTemperature, 0);
    }

    [Theory]
    [InlineData(0f, 100f, 0.4f)]
    [InlineData(0f, 0f, 0.8f)]
    public void StarvingAndThirstingCostHealthEachSecond(float hunger, float thirst, float perSecond)
    {
        var player = Enter();
        player.Hunger = hunger;
        player.Thirst = thirst;
        var before = player.Health;

        Player.Run(10);

        // Hunger at 0 alone costs 0.4 a second, 4 over 10 s. With thirst at 0 too, it costs 0.8 a
        // second, 8 over 10 s.
        Assert.Equal(before - 10 * perSecond, player.Health, 0);
    }

    [Fact]
    public void AHitLowersHealthThroughBodyArmour()
    {
        var player = Enter();
        player.TryEquipItem(NewItem(Jacket), PlayerEquipmentSlotType.Clothes);
        var before = player.Health;

        // With the jacket worn, a 20-point hit costs 16 health.
        player.AddHealth(-20, 1, FPSPlayer.code.transform.position + Vector3.forward, false);

        Assert.Equal(before - 16, player.Health, 1);
    }

    [Fact]
    public void HealingRaisesTheTargetAndHealthFollowsOverTime()
    {
        var player = Enter();
        player.Health = player.TargetHealth = 50;

        // Healing raises only the target at once; health then climbs towards it.
        player.AddHealth(10, 3, Vector3.zero, false);

        Assert.Equal(60, player.TargetHealth, 1);
        Assert.Equal(50, player.Health, 1);
        Player.Run(3);
        // After 3 s health has risen by about 1.1 a second, to roughly 53.3.
        Assert.Equal(50 + 3 * 1.1f, player.Health, 0);
    }

    [Fact]
    public void DeathLeavesTheBagAsANamedDeathBoxAndShowsTheDeathScreen()
    {
        var player = Enter();
        Bag.AddItem(NewItem(Plank, 6));

        player.AddHealth(-1000, 3, Vector3.zero, false);
        // One short run lets the death handling finish.
        Player.Run(0.1f);

        Assert.True(player.IsDead);
        Assert.True(Bag.IsEmpty());
        Assert.True(Global.code.uiDeath.gameObject.activeSelf);
        var bag = Assert.Single(Object.FindObjectsOfType<DroppedBag>());
        Assert.Equal(6, bag.GetComponent<Storage>().GetItemAmountByID(Plank));
        // The death box's flag carries the character's name, Ava, from the new-character lines.
        Assert.Equal("Ava", bag.flag.Find("PlayerName").GetComponent<UnityEngine.UI.Text>().text);
        // The box is also kept in the global data as a death bag under that name.
        var saved = Assert.Single(Mainframe.code.M_GlobalData.AllDroppedBags);
        Assert.True(saved.IsDeathBag);
        Assert.Equal("Ava", saved.playerName);
    }

    [Fact]
    public void AfterTheCountdownRespawnBringsThePlayerBackAtARespawnZone()
    {
        var player = Enter();
        player.AddHealth(-1000, 3, Vector3.zero, false);
        // During the respawn countdown the button cannot be pressed.
        Assert.False(Global.code.uiDeath.buttonRespawn.interactable);

        Player.Run(Mainframe.code.WorldManager.RespawnTime + 1);
        Assert.True(Global.code.uiDeath.buttonRespawn.interactable);
        Assert.Equal("0", Global.code.uiDeath.txtTimer.text);
        Fixtures.Run("click UIDeath.RandomRespawnBtn");

        Assert.False(player.IsDead);
        Assert.False(Global.code.uiDeath.gameObject.activeSelf);
        // A random respawn brings the player back with 60% of max health, hunger 40 and at height
        // 35.
        Assert.Equal(player.MaxHealth * 0.6f, player.Health, 1);
        Assert.Equal(40, player.Hunger, 1);
        Assert.Equal(35, FPSPlayer.code.transform.position.y);
    }


    // ---- sleep ----

    // The user builds a bed from the build menu's furniture with planks from the cheat panel, and walks up to it.
    static Bed BuildBed()
    {
        // Four planks pay for the bed.
        for (var i = 0; i < 4; i++)
        {
            Fixtures.Run(Fixtures.GiveItem("Wood Plank"));
        }
        // The keys open the build menu, show the furniture, pick the bed, place it with the fire
        // button, and leave with Mouse2.
        Fixtures.Run("key B", "click UIBuilding.ChangeSpecificType " + (int)BuildType.O_Furniture, "click BuildingIcon.Build", "wait 0.1", "key Mouse0", "key Mouse2");
        var bed = Assert.Single(Global.code.PlayerBuildings).GetComponent<Bed>();
        // Walking forward 0.6 s brings the player up to the bed. The 5.2 s wait comes before any
        // sleep test goes on.
        Fixtures.Run("hold W 0.6", "wait 5.2");
        return bed;
    }

    [Fact]
    public void SleepingInABedRestoresEnergySkipsEightHoursAndStartsTheCoolDown()
    {
        var player = Enter();
        BuildBed();
        player.Energy = player.Stamina = 30;
        Assert.True(Mainframe.code.M_GlobalData.CanSleep);
        var hour = EnviroSkyMgr.instance.GetCurrentHour();

        // Holding F at the bed asks for confirmation; after it, the sleep runs in 1.5 s.
        Fixtures.Run("hold F 0.3", "click UIConfirmation.btnConfirm", "wait 1.5");

        // Sleeping moves the clock 8 hours on, fills energy, frees the bed and clears CanSleep
        // until the cool-down ends.
        Assert.Equal(hour + 8, EnviroSkyMgr.instance.GetCurrentHour());
        Assert.Equal(player.MaxEnergy, player.Energy, 1);
        Assert.Null(player.CurBed);
        Assert.False(Mainframe.code.M_GlobalData.CanSleep);
        Assert.False(Global.code.uiCombat.IsFocusedInteraction);
    }

    [Fact]
    public void ABedRefusesSleepWhileAnEnemyIsNear()
    {
        var player = Enter();
        var bed = BuildBed();
        var enemy = new GameObject("Enemy");
        // A character listed 10 m from the bed counts as an enemy near it.
        enemy.transform.position = bed.transform.position + Vector3.right * 10;
        WorldScene.code.allCharacters.AddItem(enemy.transform);

        Fixtures.Run("hold F 0.3");

        // No confirmation panel was opened and no bed was taken.
        Assert.Null(bed.uiConfirmation);
        Assert.Null(player.CurBed);
    }

    [Fact]
    public void TheDeathScreenOffersTheOwnBedToRespawnAt()
    {
        var player = Enter();
        var bed = BuildBed();

        player.AddHealth(-1000, 3, Vector3.zero, false);
        Player.Run(Mainframe.code.WorldManager.RespawnTime + 1);
        Fixtures.Run("click BedBtnPrefab");

        Assert.False(player.IsDead);
        // Respawning at the bed puts the player 2 m above it.
        Assert.Equal(bed.transform.position + Vector3.up * 2, FPSPlayer.code.transform.position);
    }

    // ---- skills ----

    [Fact]
    public void GatheringGivesScavengingExperienceUntilItsLevelRises()
    {
        var player = Enter();
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        var prefab = EngineHost.CreatePrefab("Shell", typeof(Fusion.NetworkObject), typeof(Collectable), typeof(Interaction));
        var runner = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
        // Eleven shells are spawned and picked up one by one, each in view and within reach.
        for (var i = 0; i < 11; i++)
        {
            // Shells on the beach, as the level places them.
            runner.Spawn(prefab.GetComponent<Fusion.NetworkObject>(), cam.position + cam.forward * 1.5f, Quaternion.identity);
            Fixtures.Run("wait 0.2", "hold F 0.3");
        }

        // Eleven gatherings raise the scavenging level to 1.
        Assert.Equal(1, player.PlayerSkill.GetSkillLevel(PlayerSkillType.Scavenging));
    }
}
