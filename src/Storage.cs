using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;
using Random = UnityEngine.Random;
#if UNITY_EDITOR
using UnityEditor;
#endif

public sealed class Storage : MonoBehaviour
{
    [SerializeField] private Item[] items = Array.Empty<Item>();

    [SerializeField] private int maxItemsAmount;

    public bool isTakeItemAllowed = true;
    public bool isPutItemAllowed = true;
    public bool IsPlayerStorage { get; private set; }
    public bool IsQuickSlotStorage { get; private set; }
    public IReadOnlyList<Item> Items => items;

    public int MaxItemsAmount
    {
        get => maxItemsAmount;
        set
        {
            if (value == maxItemsAmount)
            {
                return;
            }

            // if the new maxItemsAmount is smaller than the current maxItemsAmount, we need to drop the items in the overlapped slots to the world
            if (value < maxItemsAmount)
            {
                // using a simple and quick way to quickly get all items that have index in range [value, maxItemsAmount)

                Span<int> itemIndicesInRange = stackalloc int[maxItemsAmount - value];
                var unprocessedItemsIndicesInRangeLength = 0;
                for (var i = value; i < maxItemsAmount; i++)
                {
                    if (!Items[i])
                        continue;

                    itemIndicesInRange[unprocessedItemsIndicesInRangeLength] = i;
                    unprocessedItemsIndicesInRangeLength++;
                }

                if (unprocessedItemsIndicesInRangeLength > 0)
                {
                    var itemsToDrop = new ItemSaveDataNetworkStruct[unprocessedItemsIndicesInRangeLength];

                    for (var i = 0; i < unprocessedItemsIndicesInRangeLength; i++)
                    {
                        var item = Items[itemIndicesInRange[i]];
                        itemsToDrop[i] = new ItemSaveDataNetworkStruct(item);
                        RemoveItemAtIndex(itemIndicesInRange[i], true);
                    }

                    DropItemsToWorldAsBag(itemsToDrop);
                }
            }

            maxItemsAmount = value;
            Array.Resize(ref items, value);
        }
    }

    private void DropItemToWorld(Item item)
    {
        if (!GlobalDataHelper.IsGlobalDataValid())
            return;

        var t = transform;
        Mainframe.code.M_GlobalData.SpawnDiscardedItem(item, t.position + t.forward);
    }

    private void DropItemsToWorldAsBag(ItemSaveDataNetworkStruct[] itemsToDrop)
    {
        if (!GlobalDataHelper.IsGlobalDataValid())
            return;

        var globalData = Mainframe.code.M_GlobalData;

        BrideBexLogger.Log(this, $"DropItemsToWorldAsBag {itemsToDrop.Length}");

        Vector3 dropPos;
        if (IsPlayerStorage)
        {
            var playerTr = FPSPlayer.code.transform;
            dropPos = playerTr.position + playerTr.forward;
        }
        else
        {
            var tr = transform;
            dropPos = tr.position + tr.forward;
        }

        globalData.RPC_GenerateDroppedBag(itemsToDrop, dropPos);
    }

    private void DropItemToWorld(ItemSaveData item)
    {
        if (!GlobalDataHelper.IsGlobalDataValid())
            return;

        var t = transform;
        Mainframe.code.M_GlobalData.RPC_RequestSpawnDiscardedItem(new ItemSaveDataNetworkStruct(item),
            t.position + t.forward);
    }

    public void Init(int storageCapacity)
    {
        if (MaxItemsAmount == storageCapacity && items.Length == MaxItemsAmount)
        {
            return;
        }

        MaxItemsAmount = storageCapacity;
        Array.Resize(ref items, storageCapacity);
    }

    private void Awake()
    {
        Init(MaxItemsAmount);
    }

    public void Start()
    {
        InitIsPlayerStorageAndIsQuickSlot();
    }

    private void InitIsPlayerStorageAndIsQuickSlot()
    {
        var parentTransform = transform.parent;
        if (!parentTransform)
        {
            IsPlayerStorage = false;
            IsQuickSlotStorage = false;
            return;
        }

        IsPlayerStorage = parentTransform.TryGetComponent<PlayerCharacter>(out var playerCharacter);

        IsQuickSlotStorage = playerCharacter && playerCharacter.quickSlotStorage == this;
    }

    public Item GetItemAtIndex(int index)
    {
        if (index < 0 || index >= Items.Count)
            return null;

        return Items[index];
    }

    /// <summary>
    /// Go through all items in the storage and return the first item with the same id
    /// </summary>
    /// <param name="itemID"></param>
    /// <param name="resultItem"></param>
    /// <returns></returns>
    public bool TryGetItemByID(int itemID, out Item resultItem)
    {
        resultItem = null;
        foreach (var item in Items)
        {
            // if item is not assigned, continue
            if (!item || item.ItemID != itemID)
                continue;

            resultItem = item;
            return true;
        }

        return false;
    }

    public int GetItemAmountByID(int itemID)
    {
        return Items
            .Where(item => item && item.ItemID == itemID)
            .Sum(item => item.Amount);
    }

    public Item GetItemByID(int itemID, bool fullCondition = false)
    {
        if (!fullCondition)
            // return the first item that is not full condition
            return GetItemsByID(itemID).FirstOrDefault(item => item && Math.Abs(item.Condition - item.MaxCondition) >= 0.01);

        var items = GetItemsByID(itemID);
        // sort items by condition from high to low
        items.Sort((a, b) => b.Condition.CompareTo(a.Condition));
        return items.Count <= 0 ? null : items[0];
    }

    public List<Item> GetItemsByID(int itemID)
    {
        var resultItems = new List<Item>();

        foreach (var item in Items)
        {
            // if item is not assigned, continue
            if (!item || item.ItemID != itemID)
            {
                continue;
            }

            resultItems.Add(item);
        }

        return resultItems;
    }

    public void RemoveItemAtIndex(int index, bool destroyItem = false)
    {
        CancelInvoke(nameof(UpdateWishlist));
        Invoke(nameof(UpdateWishlist), 0.1f);
        var itemToRemove = Items[index];
        if (!itemToRemove)
        {
            return;
        }

        BrideBexLogger.Log(this,
            $"RemoveItemAtIndex {index} Name: {itemToRemove.ItemID} <color=red>destroyItem: {destroyItem}</color>");

        items[index] = null;
        itemToRemove.DeactivateFromStorage(this);
        if (destroyItem)
        {
            Destroy(itemToRemove.gameObject);
        }
    }

    private void SetItemAtIndex(Item item, int index)
    {
        items[index] = item;

        if (item)
        {
            item.InitAsStorageItem(this, index);
        }
    }

    public int ConsumeItem(int itemId, int amount)
    {
        if (amount == 0)
            return 0;
        var consumedAmount = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var curItem = Items[i];
            if (!curItem || curItem.ItemID != itemId)
                continue;
            if (amount >= curItem.Amount)
            {
                amount -= curItem.Amount;
                consumedAmount += curItem.Amount;
                RemoveItemAtIndex(i, true);
            }
            else
            {
                items[i].Amount -= amount;
                consumedAmount += amount;
                break;
            }
        }

        return consumedAmount;
    }

    public bool TryConsumeItem(Item itemToBeConsumed)
    {
        for (var index = 0; index < Items.Count; index++)
        {
            var item = Items[index];
            if (!item || item != itemToBeConsumed)
                continue;

            RemoveItemAtIndex(index);
            return true;
        }

        return false;
    }

    public void RemoveItem(Item item)
    {
        CancelInvoke(nameof(UpdateWishlist));
        Invoke(nameof(UpdateWishlist), 0.1f);
        for (var i = 0; i < maxItemsAmount; i++)
        {
            if (Items[i] != item)
                continue;

            RemoveItemAtIndex(i);
            break;
        }
    }

    public void RemoveAndDestroyAllItems(bool needImmediate = false)
    {
        if (needImmediate)
        {
            foreach (var item in Items)
            {
                if (item)
                    DestroyImmediate(item.gameObject);
            }
        }
        else
        {
            foreach (var item in Items)
            {
                if (item)
                    Destroy(item.gameObject);
            }
        }
    }

    public bool IsAbleToAddItemWithAmount(Item item, int amountToAdd, out int availableAmount)
    {
        availableAmount = 0;
        if (!item)
            return false;

        var itemStackAmount = item.stackAmount;

        for (int index = 0; index < Items.Count; index++)
        {
            var existingItem = Items[index];
            if (!existingItem)
            {
                availableAmount += itemStackAmount;
                // not break here because we need to check if the rest slots can stack all remaining amount
            }
            else
            {
                // If have same item type
                if (existingItem.ItemID != item.ItemID)
                    continue;

                availableAmount += existingItem.AvailableStackAmount;
            }

            if (availableAmount >= amountToAdd)
            {
                // return true if enough available amount is found finally
                return true;
            }
        }
        // not any items can be added to the storage or there are not enough available amount
        return false;
    }

    public bool TryAddItemWithAmount(Item item, int amountToAdd, out int amountAdded)
    {
        amountAdded = 0;
        if (!item)
        {
            return false;
        }

        var itemStackAmount = item.stackAmount;

        for (var index = 0; index < Items.Count; index++)
        {
            var existingItem = Items[index];
            if (!existingItem)
            {
                if (amountToAdd > itemStackAmount)
                {
                    // Stack all available amount in the slot until no enough amount to stack
                    amountToAdd -= itemStackAmount;
                    amountAdded += itemStackAmount;

                    // Create a new item instance and stack the item
                    var newItem = Utility.Instantiate(item);
                    newItem.Amount = itemStackAmount;

                    // Otherwise, add the item directly
                    SetItemAtIndex(newItem, index);
                    continue;
                }

                amountAdded += amountToAdd;

                // Create a new item instance and stack the item
                var newItem2 = Utility.Instantiate(item);
                newItem2.Amount = amountToAdd;

                // If the added amount is smaller than the item's stackAmount, and slot is empty, add it like adding from world
                SetItemAtIndex(newItem2, index);
                return true;
            }

            // If have same item type
            if (existingItem.ItemID == item.ItemID)
            {
                var availableAmount = existingItem.AvailableStackAmount;

                if (availableAmount >= amountToAdd)
                {
                    amountAdded += amountToAdd;
                    existingItem.Amount += amountToAdd;

                    // there are enough slots to store it
                    // stop the loop
                    return true;
                }

                amountToAdd -= availableAmount;
                amountAdded += availableAmount;

                // Stack all available amount in the slot until no enough amount to stack
                existingItem.Amount = existingItem.stackAmount;
            }
        }

        // There are not enough slots to store it
        return false;
    }

    public bool AddItem(Transform itemTransform, bool showHint = true)
    {
        if (!itemTransform)
        {
            BrideBexLogger.LogError(this, "AddItem: itemTransform is null");
            return false;
        }

        if (itemTransform.TryGetComponent(out Item item))
        {
            return AddItem(item, showHint);
        }

        BrideBexLogger.LogError(this, "AddItem: " + itemTransform.name + " does not have Item component");
        return false;
    }

    public bool AddItem(Item item, bool showHint = false, bool placeInEmptySlot = false)
    {
        void PlayItemPickupSound(Item m)
        {
            if (m.sndPickup)
            {
                RM.code.PlayOneShot(m.sndPickup, Random.Range(0.9f, 1.1f));
            }
            else
            {
                RM.code.PlayOneShot(
                    Global.code.Player.sndGenericPickup[Random.Range(0, Global.code.Player.sndGenericPickup.Length)],
                    Random.Range(0.9f, 1.1f));
            }
        }

        void RemoveFromInteractableItemsAndDestroy(Item o)
        {
            if (WorldScene.code)
            {
                WorldScene.code.interactableItems.RemoveItem(o.transform);
            }

            Destroy(o.gameObject);
        }
        CancelInvoke(nameof(UpdateWishlist));
        Invoke(nameof(UpdateWishlist), 0.1f);

        if (!IsPlayerStorage)
        {
            showHint = false;
        }

        // special case
        // if the item amount is greater than the item's stackAmount, by right it shouldn't happen, but in editor, the item's amount can be set to a value greater than the item's stackAmount
        // so we need to check it and deal with it
        if (item.Amount > item.stackAmount)
        {
            // create a new item instance and assign it to the overflowed part
            var newItem = Utility.Instantiate(item);
            newItem.Amount = item.Amount - item.stackAmount;
            // assign the max value of stackAmount to the current item
            item.Amount = item.stackAmount;
            // re-add the new item
            AddItem(newItem, showHint, placeInEmptySlot);
        }

        if (CheckAndProcessPlayerObtainQuestItem(item))
            return true;

        OnPlayerObtainItem(item);

        // attempts to add item to the existing slot
        var amountRemained = item.Amount;

        if (!placeInEmptySlot)
        {
            for (int j = 0; j < maxItemsAmount; j++)
            {
                if (!Items[j] || Items[j].ItemID != item.ItemID)
                    continue;

                var existingItem = Items[j];

                var availableStackAmount = existingItem.stackAmount - existingItem.Amount;

                if (availableStackAmount >= amountRemained)
                {
                    items[j].Amount += amountRemained;
                    RemoveFromInteractableItemsAndDestroy(item);
                    if (Global.code && showHint == true)
                    {
                        for (var i = 0; i < amountRemained; i++)
                        {
                            Global.code.uiCombat.AddRollHint(1, existingItem);
                        }

                        PlayItemPickupSound(existingItem);
                    }

                    return true;
                }

                amountRemained -= availableStackAmount;
                items[j].Amount = existingItem.stackAmount;
            }
        }

        if (amountRemained == 0)
            return true;

        if (amountRemained < 0)
        {
            BrideBexLogger.LogError(this, $"amountRemained = {amountRemained} < 0");
            return true;
        }

        for (var j = 0; j < maxItemsAmount; j++)
        {
            if (Items[j])
                continue;

            item.Amount = amountRemained;
            SetItemAtIndex(item, j);
            InitNewItemAsInventoryItem(item);

            if (GlobalDataHelper.IsGlobalDataValid() && item.dataInstance)
            {
                Mainframe.code.M_GlobalData.AddDataInstances(item.dataInstance);
            }

            if (!Global.code)
            {
                return true;
            }

            if (WorldScene.code.interactableItems.CheckItem(item.transform))
                WorldScene.code.interactableItems.RemoveItem(item.transform);

            for (var i = 0; i < amountRemained; i++)
            {
                if (showHint == true)
                {
                    Global.code.uiCombat.AddRollHint(1, item);
                    PlayItemPickupSound(item);
                }
            }

            return true;
        }


        // Can't add to this storage
        item.Amount = amountRemained;

        PlayItemPickupSound(item);

        // Spawn item to ground
        if (GlobalDataHelper.IsGlobalDataValid())
        {
            var globalData = Mainframe.code.M_GlobalData;
            var t = RPGCamera.code.transform;
            globalData.RPC_RequestSpawnDiscardedItem(new ItemSaveDataNetworkStruct(item),
                t.position + t.forward);
            BrideBexLogger.Log(this, $"Inventory full, drop item {item.ItemID} to world");
        }

        if (Global.code)
            Global.code.uiCombat.AddHint(LocalizedHints.InventoryFullHint, Color.red, -99f);

        Destroy(item.gameObject);
        return false;
    }

    public void AddItemToIndex(Item newItem, int slotIndex)
    {
        CancelInvoke(nameof(UpdateWishlist));
        Invoke(nameof(UpdateWishlist), 0.1f);

        if (CheckAndProcessPlayerObtainQuestItem(newItem))
            return;

        SetItemAtIndex(newItem, slotIndex);

        if (!newItem)
            return;

        InitNewItemAsInventoryItem(newItem);
        OnPlayerObtainItem(newItem);
    }

    private void InitNewItemAsInventoryItem(Item newItem)
    {
        if (!newItem)
            return;

        newItem.transform.SetParent(transform);
        newItem.gameObject.SetActive(false);
        newItem.transform.InitAsInventoryItem();
    }


    private void UpdateWishlist()
    {
        if (Global.code)
        {
            Global.code.uiCombat.RefreshWishlist();
        }
    }

    private void OnPlayerObtainItem(Item item)
    {
        if (!IsPlayerStorage)
            return;

        if (Global.code)
        {
            Global.code.EventChannelManager.ObtainItemEventChannel.Raise(item);
        }
    }

    public ItemSaveDataNetworkStruct[] GetMinSizeItemsNetworkArray()
    {
        // get the number of slots which are not empty
        var slotsCount = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i])
                slotsCount++;
        }

        var itemsSaveDataStructArray = new ItemSaveDataNetworkStruct[slotsCount];
        var index = 0;
        // sync to network
        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i])
            {
                itemsSaveDataStructArray[index] = new ItemSaveDataNetworkStruct(Items[i]);
                index++;
            }
        }

        return itemsSaveDataStructArray;
    }

    public void SortItems()
    {
        var itemInfoList = new List<Item>();
        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i])
            {
                var itemToAdd = Items[i];

                foreach (var itemInfoAlreadyInList in itemInfoList.FindAll(x => x.ItemID == itemToAdd.ItemID))
                {
                    if (itemInfoAlreadyInList.Amount > itemToAdd.stackAmount)
                        BrideBexLogger.LogError(this, "itemInfoAlreadyInList.amount > itemToAdd.stackAmount");

                    if (itemInfoAlreadyInList.Amount != itemToAdd.stackAmount)
                    {
                        var availableStackAmount = itemInfoAlreadyInList.stackAmount - itemInfoAlreadyInList.Amount;
                        if (availableStackAmount >= itemToAdd.Amount)
                        {
                            itemInfoAlreadyInList.Amount += itemToAdd.Amount;
                            itemToAdd                    = null;
                            items[i]                     = null;
                            break;
                        }

                        itemInfoAlreadyInList.Amount += availableStackAmount;
                        itemToAdd.Amount             -= availableStackAmount;
                    }
                }

                if (itemToAdd != null && itemToAdd.Amount > 0)
                {
                    itemInfoList.Add(itemToAdd);
                }

                items[i] = null;
            }
        }

        itemInfoList.Sort(delegate(Item x, Item y) { return String.Compare(x.DisplayName, y.DisplayName, StringComparison.Ordinal); });

        for (var i = 0; i < itemInfoList.Count; i++)
        {
            SetItemAtIndex(itemInfoList[i], i);
        }
    }

    public bool IsEmpty()
    {
        return Items.All(item => !item);
    }

    private bool CheckAndProcessPlayerObtainQuestItem(Item item)
    {
        if (!item)
            return false;

        // Check if storage is in a player or not
        if (!transform.parent || !transform.parent.GetComponent<PlayerCharacter>())
        {
            return false;
        }

        // Check if this item is quest item or not
        if (!item.TryGetComponent<QuestItem>(out var questItem))
        {
            return false;
        }

        if (Global.code)
        {
            Global.code.EventChannelManager.ObtainQuestItemEventChannel.Raise(questItem);
        }

        // The quest takes the item, so it stays neither in the bag nor where it was picked up.
        Destroy(item.gameObject);
        return true;
    }


    public StorageSaveData GetStorageSaveData()
    {
        // each player storage saves at least 50 slots
        var itemSaveDataArray = new ItemSaveData[Math.Max(50, Items.Count)];
        for (var i = 0; i < Items.Count; i++)
        {
            ItemSaveData itemSaveData = null;
            if (Items[i] && Items[i].TryGetComponent(out Item item))
            {
                itemSaveData = new ItemSaveData(item);
            }

            itemSaveDataArray[i] = itemSaveData;
        }

        return new(MaxItemsAmount, itemSaveDataArray);
    }

    public void LoadData(StorageSaveData storageSaveData)
    {
        for (int i = 0; i < MaxItemsAmount; i++)
        {
            if (i >= storageSaveData.ItemSaveDataArray.Length)
                break;

            var itemSaveData = storageSaveData.ItemSaveDataArray[i];
            // If there is no data in this slot just set it to null
            if (itemSaveData == null || itemSaveData.IsInvalid)
            {
                AddItemToIndex(null, i);
            }
            else
            {
                // Spawn item with saved condition, rounds, durability...
                var newItem = Item.GetNewItem(itemSaveData);
                if (!newItem)
                {
                    AddItemToIndex(null, i);
                    continue;
                }

                AddItemToIndex(newItem, i);
            }
        }

        // if exceeds the current max items amount, drop it
        if (storageSaveData.MaxItemsAmount > MaxItemsAmount)
        {
            for (var i = MaxItemsAmount; i < storageSaveData.MaxItemsAmount; i++)
            {
                var itemSaveData = storageSaveData.ItemSaveDataArray[i];
                if (itemSaveData != null && !itemSaveData.IsInvalid)
                {
                    DropItemToWorld(itemSaveData);
                }
            }
        }
    }

    public void SyncWithItemNetworkStructArray(NetworkArray<ItemSaveDataNetworkStruct> itemNetworkStructs)
    {
        for (var i = 0; i < MaxItemsAmount; i++)
        {
            var newItemData = itemNetworkStructs.Get(i);
            if (!newItemData.Equals(Items[i]))
            {
                if (newItemData.IsInvalid)
                {
                    RemoveItemAtIndex(i, true);
                    continue;
                }

                var newItem = Item.GetNewItem(newItemData);
                RemoveItemAtIndex(i, true);
                AddItemToIndex(newItem, i);
            }
        }
    }

    public void SyncWithItemNetworkStructArray(ItemSaveDataNetworkStruct[] itemNetworkStructs)
    {
        // Destroy all current items
        RemoveAndDestroyAllItems();

        // Update max items amount this storage has
        Init(itemNetworkStructs.Length);

        // Spawn new items
        for (var i = 0; i < MaxItemsAmount; i++)
        {
            var newItemData = itemNetworkStructs[i];

            if (newItemData.IsInvalid)
            {
                continue;
            }

            var newItem = Item.GetNewItem(newItemData);
            AddItemToIndex(newItem, i);
        }
    }
}
