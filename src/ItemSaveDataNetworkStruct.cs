using Fusion;
using UnityEngine;

/// <summary>
/// Network form of ItemSaveData, 21 words: ItemID, Amount, Condition and up to four properties.
/// An ItemID of 0 or less, as in a default struct, marks an empty slot.
/// </summary>
[NetworkStructWeaved(21)]
public struct ItemSaveDataNetworkStruct : INetworkStruct
{
    public const int PropertyCapacity = 4;

    [Networked]
    public int ItemID { get; set; }
    [Networked]
    public int Amount { get; set; }
    [Networked]
    public float Condition { get; set; }
    [Networked, Capacity(PropertyCapacity)]
    public NetworkDictionary<int, ItemPropertyNetworkStruct> ItemProperties { get; private set; }

    public bool IsInvalid => ItemID <= 0;

    public ItemSaveDataNetworkStruct(Item item) : this(item ? new ItemSaveData(item) : null)
    {
    }

    public ItemSaveDataNetworkStruct(ItemSaveData itemSaveData)
    {
        ItemID = 0;
        Amount = 0;
        Condition = 0;
        ItemProperties = new NetworkDictionary<int, ItemPropertyNetworkStruct>(PropertyCapacity);
        if (itemSaveData == null || itemSaveData.IsInvalid)
        {
            return;
        }

        ItemID = itemSaveData.ItemID;
        Amount = itemSaveData.Amount;
        Condition = itemSaveData.Condition;
        foreach (var itemPropKV in itemSaveData.ItemProperties)
        {
            if (ItemProperties.Count >= PropertyCapacity)
            {
                break;
            }

            ItemProperties.Add(itemPropKV.Key, new ItemPropertyNetworkStruct(itemPropKV.Value));
        }
    }

    /// <summary>
    /// True when this slot holds what the item would send: an empty slot equals a missing item,
    /// otherwise ID, amount, condition and every property must match.
    /// </summary>
    public bool Equals(Item item)
    {
        if (!item)
        {
            return IsInvalid;
        }

        if (IsInvalid || ItemID != item.ItemID || Amount != item.Amount || !Mathf.Approximately(Condition, item.Condition))
        {
            return false;
        }

        if (ItemProperties.Count != Mathf.Min(item.itemProperties.Count, PropertyCapacity))
        {
            return false;
        }

        foreach (var itemPropKV in item.itemProperties)
        {
            if (!ItemProperties.TryGet(itemPropKV.Key, out ItemPropertyNetworkStruct networkProperty))
            {
                return false;
            }

            if (networkProperty.IsInt != itemPropKV.Value.IsInt || (networkProperty.IsInt && networkProperty.intValue != (int)itemPropKV.Value))
            {
                return false;
            }
        }

        return true;
    }

    public override string ToString()
    {
        return IsInvalid ? "Empty" : $"ItemID: {ItemID}, Amount: {Amount}, Condition: {Condition}";
    }
}
