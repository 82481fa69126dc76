using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Saved form of an item: prefab ID, amount, condition and properties. An ItemID of 0 or less
/// marks an empty slot.
/// </summary>
[Serializable]
public sealed class ItemSaveData
{
    [SerializeField]
    private int itemID;
    [SerializeField]
    private int amount;
    [SerializeField]
    private float condition;
    [SerializeField]
    private Dictionary<int, ItemProperty> itemProperties = new Dictionary<int, ItemProperty>();

    public int ItemID => itemID;
    public int Amount => amount;
    public float Condition => condition;
    public Dictionary<int, ItemProperty> ItemProperties => itemProperties ??= new Dictionary<int, ItemProperty>();
    public bool IsInvalid => itemID <= 0;

    public ItemSaveData()
    {
    }

    public ItemSaveData(Item item)
    {
        SetValues(item);
    }

    /// <summary>
    /// Only int properties cross the network, so string properties are not restored from a struct.
    /// </summary>
    public ItemSaveData(ItemSaveDataNetworkStruct itemSaveDataNetworkStruct)
    {
        if (itemSaveDataNetworkStruct.IsInvalid)
        {
            return;
        }

        itemID = itemSaveDataNetworkStruct.ItemID;
        amount = itemSaveDataNetworkStruct.Amount;
        condition = itemSaveDataNetworkStruct.Condition;
        foreach (var itemPropKV in itemSaveDataNetworkStruct.ItemProperties)
        {
            if (itemPropKV.Value.IsInt)
            {
                ItemProperties[itemPropKV.Key] = itemPropKV.Value.intValue;
            }
        }
    }

    /// <summary>
    /// A null or destroyed item empties the slot. Properties are copied, so later changes to the
    /// item do not reach the saved data.
    /// </summary>
    public void SetValues(Item item)
    {
        ItemProperties.Clear();
        if (!item)
        {
            itemID = 0;
            amount = 0;
            condition = 0;
            return;
        }

        itemID = item.ItemID;
        amount = item.Amount;
        condition = item.Condition;
        foreach (var itemPropKV in item.itemProperties)
        {
            itemProperties.Add(itemPropKV.Key, new ItemProperty(itemPropKV.Value.PropertyValue));
        }
    }

    public override string ToString()
    {
        return IsInvalid ? "Empty" : $"ItemID: {itemID}, Amount: {amount}, Condition: {condition}, Properties: {ItemProperties.Count}";
    }
}
