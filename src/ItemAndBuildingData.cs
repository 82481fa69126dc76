/*
 * Scriptable singleton with serialized lists that pair item and building prefabs with their IDs.
 * An entry is added only when its prefab GameObject is not already listed, which is checked by a
 * linear scan. The clear methods remove entries whose prefab reference has become null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemAndBuildingData : SingletonScriptableObject
{
    [SerializeField] private List<ItemIndexData> ItemIndexDatas = new List<ItemIndexData>();

    [SerializeField] private List<BuildingIndexData> BuildingIndexDatas = new List<BuildingIndexData>();

    public int ItemMaxIndex;
    public int BuildingMaxIndex;

    private List<Item> items = new List<Item>();
    private List<Item> needSetDataItems = new List<Item>();

    private List<BuildingPiece> pieces = new List<BuildingPiece>();
    private List<BuildingPiece> needSetDataPieces = new List<BuildingPiece>();

    private const string ItemPath = "Assets/Resources/Items/";
    private const string BuildingPath = "Assets/Resources/Buildings/";

    public bool HasItem(GameObject item)
    {
        for (var i = 0; i < ItemIndexDatas.Count; i++)
        {
            // Matching is by GameObject reference, so two different prefabs that share an ItemID
            // both get entries.
            if (ItemIndexDatas[i].Item == item)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasBuilding(GameObject building)
    {
        for (var i = 0; i < BuildingIndexDatas.Count; i++)
        {
            if (BuildingIndexDatas[i].BuildingPiece == building)
            {
                return true;
            }
        }

        return false;
    }

    public void AddItemData(Item item)
    {
        if (!HasItem(item.gameObject))
        {
            ItemIndexDatas.Add(new ItemIndexData(item));
        }
    }

    public void AddBuildingData(BuildingPiece buildingPiece)
    {
        if (!HasBuilding(buildingPiece.gameObject))
        {
            BuildingIndexDatas.Add(new BuildingIndexData(buildingPiece));
        }
    }

    public void ClearNullItemData()
    {
        // Iterates backwards so that RemoveAt does not shift the indices still to be visited.
        for (var i = ItemIndexDatas.Count - 1; i >= 0; i--)
        {
            // Unity's == treats a destroyed or missing prefab reference as null, so deleted assets
            // are pruned as well.
            if (ItemIndexDatas[i].Item == null)
            {
                ItemIndexDatas.RemoveAt(i);
            }
        }
    }

    public void ClearNullBuildingData()
    {
        for (var i = BuildingIndexDatas.Count - 1; i >= 0; i--)
        {
            if (BuildingIndexDatas[i].BuildingPiece == null)
            {
                BuildingIndexDatas.RemoveAt(i);
            }
        }
    }

    public void SetItemID()
    {
    }

    public void SetBuildingID()
    {
    }
}

[System.Serializable]
public class ItemIndexData
{
    public int ItemID;
    public GameObject Item;

    /// <summary>
    /// The ID is captured at construction, so later changes to the item's ItemID do not show here.
    /// </summary>
    public ItemIndexData(Item item)
    {
        ItemID = item.ItemID;
        Item = item.gameObject;
    }
} 

[System.Serializable]
public class BuildingIndexData
{
    public int BuildingID;
    public GameObject BuildingPiece;

    public BuildingIndexData(BuildingPiece buildingPiece)
    {
        BuildingID = buildingPiece.BuildingID;
        BuildingPiece = buildingPiece.gameObject;
    }
} 
