/*
 * Wraps an Item so it can stand for either a placeable building piece or another item, keeping
 * which kind and its ID in the item's property dictionary. InitBuildingItem writes those
 * properties when the item is made. OnItemCreated, hooked up in Awake, reads them back and
 * restores the linked BuildingPiece, name and icon.
 */
using System;
using UnityEngine;

[Serializable]
public class BuildingItem : MonoBehaviour
{
	/// <summary>
	/// Stored as an int property, so BuildingPiece is saved as 0 and Item as 1.
	/// </summary>
	private enum BuildingItemType
	{
		BuildingPiece,
		Item
	}

	/// <summary>
	/// Keys into itemProperties: Type is 0 and ID is 1, so an item made from item 42 carries {0: 1,
	/// 1: 42}.
	/// </summary>
	private enum BuildingItemPropertyKey
	{
		Type,
		ID
	}

	public Item M_Item;

	public int BuildingID;

	private BuildingItemType M_BuildingItemType;

	public BuildingPiece M_BuildingPiece;

	private void Awake()
	{
		// -1 marks no building yet, and it stays -1 when OnItemCreated finds either property
		// missing.
		BuildingID = -1;
		M_Item = GetComponent<Item>();
		M_Item.OnItemCreated += OnItemCreated;
	}

	private void OnItemCreated()
	{
		if (!M_Item.itemProperties.TryGetValue((int)BuildingItemPropertyKey.Type, out var typeProperty) || !M_Item.itemProperties.TryGetValue((int)BuildingItemPropertyKey.ID, out var idProperty))
		{
			return;
		}
		M_BuildingItemType = (BuildingItemType)(int)typeProperty;
		BuildingID = (int)idProperty;
		if (M_BuildingItemType == BuildingItemType.BuildingPiece)
		{
			if (RM.code.AllBuildingDic.TryGetValue(BuildingID, out var buildingPiece))
			{
				M_BuildingPiece = buildingPiece;
				M_Item.localizedItemName = M_BuildingPiece.localizedBuildingName;
				M_Item.icon = M_BuildingPiece.icon;
			}
		}
		else if (RM.code.ItemDictionary.TryGetValue(BuildingID, out var itemPrefab))
		{
			// The prefab may have no BuildingPiece, in which case M_BuildingPiece becomes null.
			M_BuildingPiece = itemPrefab.GetComponent<BuildingPiece>();
			M_Item.localizedItemName = itemPrefab.localizedItemName;
			M_Item.icon = itemPrefab.icon;
		}
	}

	public void InitBuildingItem(BuildingPiece buildingPiece, Item item)
	{
		// A non-null item wins over buildingPiece, and the piece is then taken from that item's
		// prefab.
		if (item != null)
		{
			M_Item.localizedItemName = item.localizedItemName;
			M_Item.icon = item.icon;
			BuildingID = item.ItemID;
			M_BuildingPiece = RM.code.ItemDictionary[BuildingID].GetComponent<BuildingPiece>();
			M_BuildingItemType = BuildingItemType.Item;
		}
		else
		{
			M_Item.localizedItemName = buildingPiece.localizedBuildingName;
			M_Item.icon = buildingPiece.icon;
			BuildingID = buildingPiece.BuildingID;
			M_BuildingPiece = RM.code.AllBuildingDic[BuildingID];
			M_BuildingItemType = BuildingItemType.BuildingPiece;
		}
		// These two entries are what OnItemCreated later reads to rebuild the same state.
		M_Item.itemProperties.Add((int)BuildingItemPropertyKey.Type, (int)M_BuildingItemType);
		M_Item.itemProperties.Add((int)BuildingItemPropertyKey.ID, BuildingID);
	}

	public BuildingPiece GetBuildPiece()
	{
		return M_BuildingPiece;
	}
}
