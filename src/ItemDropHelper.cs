/*
 * Rolls loot entries into the player's storage, and picks an index from integer weights by binary
 * search over running totals.
 */
using System.Collections.Generic;
using UnityEngine;


public static class ItemDropHelper
{
    public static void DropPossibleItemsToPlayerInventory(List<PossibleItem> possibleItems)
    {
        for (int i = 0; i < possibleItems.Count; i++)
        {
            if (possibleItems[i].probability > Random.Range(0.0f, 1.0f))
            {
                Transform item = possibleItems[i].item;
                // The integer overload of Random.Range excludes its upper bound, so the +1 lets
                // maxCount itself be rolled.
                int count = Random.Range(possibleItems[i].minCount, possibleItems[i].maxCount + 1);
                if (item)
                {
                    item = Utility.Instantiate(item);
                    item.GetComponent<Item>().Amount = count;
                    Global.code.Player.playerStorage.AddItem(item, true);
                }
            }
        }
    }

    public static int GetRandomIndexByWeight(List<int> dropList)
    {
        // An empty list only logs: the search loop is skipped and index 0 is returned.
        if (dropList.Count == 0) { Debug.LogError("dropList is empty"); }
        int totalSum = 0;

        List<int> weightSum = new List<int>();

        foreach (int elem in dropList)
        {
            totalSum += elem;
            weightSum.Add(totalSum);
        }

        int randomNum = Random.Range(0, totalSum);
        int itemIndex = 0;

        int searchingLastIndex = weightSum.Count;

        for (int i = 0; i < searchingLastIndex;)
        {
            itemIndex = Mathf.FloorToInt((i + searchingLastIndex) / 2f);

            int currentItemValue = weightSum[itemIndex];

            // Example: weights 2,3,5 give sums 2,5,10 and a roll in 0..9. Roll 3 narrows to index
            // 1. A roll equal to a sum, such as 5, belongs to the next bucket, so index 2 is
            // returned.
            if (currentItemValue > randomNum) { searchingLastIndex = itemIndex; }
            else if (currentItemValue < randomNum) { itemIndex += 1; i = itemIndex; }

            else { return itemIndex + 1; }
        }

        return itemIndex;
    }
}
