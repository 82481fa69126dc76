/*
 * A serializable snapshot of a discarded item: its save data, converted from the networked struct,
 * and its world position. It is filled either from a live DiscardedItem or from a struct plus a
 * position.
 */
using Fusion;
using UnityEngine;

[System.Serializable]
public partial class DiscardedItemData
{
    public ItemSaveData itemSaveData = new ItemSaveData();
    public Vector3 Pos;
    public DiscardedItemData() { }
    public DiscardedItemData(DiscardedItem discardedItem) { 
        itemSaveData = new ItemSaveData();
        itemSaveData = new ItemSaveData(discardedItem.ItemDataNetworkStruct);
        Pos = discardedItem.transform.position;
    }
    public void SetDiscardedItemData(ItemSaveDataNetworkStruct itemSaveDataNetworkStruct,Vector3 pos)
    {
        itemSaveData = new ItemSaveData(itemSaveDataNetworkStruct);
        Pos = pos;
    }
}
