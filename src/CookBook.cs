/*
 * A recipe component with a name, the raw foods it needs, the item it yields and a cook time, plus
 * a check of an item list against those needs.
 */
using System.Collections.Generic;
using UnityEngine;

public class CookBook : MonoBehaviour
{
    public string Name;
    public List<CraftingItemRequirement> requiredRawFoods = new List<CraftingItemRequirement>();
    public Transform Harvested;
    public int CookTime;

    public bool isCorrectrawFoods(List<Item> rawFoods)
    {
        for (int i = 0; i < requiredRawFoods.Count; i++)
        {
            // Counts must match exactly. For a need of 2, both one and three matching items fail.
            // Items whose IDs are not required are ignored, and an empty requirement list returns
            // true.
            if (rawFoods.FindAll(t => t.ItemID == requiredRawFoods[i].item.GetComponent<Item>().ItemID).Count != requiredRawFoods[i].amount)
                    return false;

        }

        return true;
    }
}
