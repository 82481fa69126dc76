/*
 * A trader whose stock is rebuilt on demand. Opening trade after the refresh timer has run out
 * clears the storage, rolls new items and opens the trading UI; otherwise the UI opens on the
 * existing stock.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trader : MonoBehaviour
{
    public Storage storage;
    public List<PossibleItem> PossibleItems = new List<PossibleItem>();
    public bool lootGenerated;
    public int refreshTimer;
    
    private void Awake()
    {
        storage = GetComponent<Storage>();
        storage.Init(50);
    }

    private void Start()
    {
        WorldScene.code.traders.AddItem(transform);
        // The timer drops by one each second, so the reset value of 6000 means a restock at most
        // every 6000 seconds. A timer left at zero restocks on the first trade.
        InvokeRepeating(nameof(CS), 1, 1);
    }

    private void CS()
    {
        refreshTimer--;
    }

    public void StartTrading()
    {
        if (refreshTimer <= 0)
        {
            refreshTimer = 6000;
            GenerateStorage();
        }
        else Global.code.uiTrading.Open(this);
    }

    private void GenerateStorage()
    {
        storage.RemoveAndDestroyAllItems(true);
        lootGenerated = true;
        for (var i = 0; i < PossibleItems.Count; i++)
            if (PossibleItems[i].probability > Random.Range(0f, 1f))
            {
                Transform itemToDrop = PossibleItems[i].item;
                int amountToDrop = Random.Range(PossibleItems[i].minCount, PossibleItems[i].maxCount + 1);
                if (itemToDrop)
                {
                    for (int j = 0; j < amountToDrop; j++)
                    {
                        // Each rolled unit becomes its own instance with amount 1.
                        Transform item = Utility.Instantiate(itemToDrop);
                        item.GetComponent<Item>().Amount = 1;
                        item.position = transform.position;
                        storage.AddItem(item, false);
                    }
                }
            }
        Global.code.uiTrading.Open(this);
    }
}
