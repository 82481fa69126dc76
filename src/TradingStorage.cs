using UnityEngine;
using System;
using Random = UnityEngine.Random;

/// <summary>
/// Flat 50-slot trade container; unlike Storage it never instantiates, splits or drops items.
/// </summary>
public sealed class TradingStorage : MonoBehaviour
{
    public Item[] Items = new Item[50];

    public void Start()
    {
    }

    public void RemoveItem(Item item)
    {
        for (var i = 0; i < Items.Length; i++)
        {
            if (Items[i] != item)
                continue;

            Items[i] = null;
            break;
        }
    }

    /// <summary>
    /// Tops up the first same-ID stack below stackAmount by exactly one, whatever addItem.Amount
    /// is, and destroys addItem; false when all 50 slots are full.
    /// </summary>
    public bool AddItem(Item addItem)
    {
        for (var i = 0; i < Items.Length; i++)
        {
            if (Items[i] && Items[i].ItemID == addItem.ItemID && Items[i].Amount < Items[i].stackAmount)
            {
                Items[i].Amount++;
                Destroy(addItem.gameObject);
                return true;
            }

            if (Items[i])
                continue;

            Items[i] = addItem;
            addItem.transform.SetParent(transform);
            return true;
        }

        return false;
    }
}
