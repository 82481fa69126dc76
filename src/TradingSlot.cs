/*
 * A trading-screen slot that shows one storage entry's icon, amount, condition bar and rare star,
 * and on click moves a single unit of its item to a paired storage. Initiate resets every visual
 * to empty, then fills them from the entry at the slot's index if one exists. MouseClick picks the
 * destination from the item's parent transform: trader storage to the left trading storage and
 * back, player storage to the right trading storage and back. After a successful move it asks the
 * trading UI to refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class TradingSlot : MonoBehaviour
{
    public int slotIndex;
    public RawImage icon;
    public Text txtamount;
    public Item item;
    public GameObject modified;
    public Image conditionBar;

    public bool isTraderSlot;

    public GameObject rareStar;

    /// <summary>
    /// This overload treats an index past the end of Items the same as a null entry, so slots
    /// beyond the item count show empty.
    /// </summary>
    public void Initiate(Storage _storage, int index)
    {
        slotIndex = index;

        item = null;
        icon.gameObject.SetActive(false);
        txtamount.gameObject.SetActive(false);
        // Resetting first means a slot reused for another index never keeps the previous item's
        // icon, amount, condition or star.
        conditionBar.fillAmount = 0;
        conditionBar.transform.parent.gameObject.SetActive(false);

        rareStar.SetActive(false);

        if (_storage.Items.Count > slotIndex)
            if (_storage.Items[slotIndex])
            {
                item = _storage.Items[slotIndex];
                icon.gameObject.SetActive(true);
                icon.texture = item.icon;

                txtamount.gameObject.SetActive(true);
                txtamount.text = "x" + item.Amount;
                if (item.showCondition)
                {
                    // The bar fills with Condition divided by 100 and is shown only for items
                    // flagged to show condition.
                    conditionBar.fillAmount = item.Condition / 100;
                    conditionBar.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    conditionBar.transform.parent.gameObject.SetActive(false);
                }
                if (item.rare)
                    rareStar.SetActive(true);
            }
            else
            {
                item = null;
                icon.gameObject.SetActive(false);
                txtamount.gameObject.SetActive(false);
                conditionBar.fillAmount = 0;
                conditionBar.transform.parent.gameObject.SetActive(false);
            }

        else
        {
            item = null;
            icon.gameObject.SetActive(false);
            txtamount.gameObject.SetActive(false);
            conditionBar.fillAmount = 0;
            conditionBar.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike the Storage overload, this one indexes Items with no count check, so index must lie
    /// within the list.
    /// </summary>
    public void Initiate(TradingStorage _storage, int index)
    {
        slotIndex = index;

        item = null;
        icon.gameObject.SetActive(false);
        txtamount.gameObject.SetActive(false);
        conditionBar.fillAmount = 0;
        conditionBar.transform.parent.gameObject.SetActive(false);

        rareStar.SetActive(false);

        if (_storage.Items[slotIndex])
        {
            item = _storage.Items[slotIndex];
            icon.gameObject.SetActive(true);
            icon.texture = item.icon;

            txtamount.gameObject.SetActive(true);
            txtamount.text = "x" + item.Amount;
            if (item.showCondition)
            {
                conditionBar.fillAmount = item.Condition / 100;
                conditionBar.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                conditionBar.transform.parent.gameObject.SetActive(false);
            }

            if (item.rare)
                rareStar.SetActive(true);
        }
        else
        {
            item = null;
            icon.gameObject.SetActive(false);
            txtamount.gameObject.SetActive(false);
            conditionBar.fillAmount = 0;
            conditionBar.transform.parent.gameObject.SetActive(false);
        }
    }

    public void MouseEnter()
    {
        // Info is shown only for a filled slot, while MouseExit always hides it.
        if (item)
            Global.code.uiTrading.ShowInfo(item);
    }

    public void MouseExit()
    {
        Global.code.uiTrading.HideInfo();
    }

    public void MouseClick()
    {
        if (!item)
            return;

        UITrading uiTrading = Global.code.uiTrading;

        // Ownership is read from the transform parent, so an item parented under none of these
        // four storages matches no branch and only the click sound plays.
        if (item.transform.parent == uiTrading.trader.storage.transform)
        {
            // The local item is a one-unit clone and this.item is the slot's source. Example:
            // clicking a stack of 3 in trader storage adds a clone of 1 to the left storage and
            // leaves 2; clicking the last one removes and destroys the source.
            Item item = Utility.Instantiate(this.item);
            item.GetComponent<Item>().Amount = 1;
            if (uiTrading.tradingStorageLeft.AddItem(item))
            {
                if (this.item.Amount > 1)
                    this.item.Amount--;
                else
                {
                    uiTrading.trader.storage.RemoveItem(this.item);
                    Destroy(this.item.gameObject);
                }

                uiTrading.Refresh();
            }
            else
            {
                // The destination refused the clone, so it is destroyed and the source keeps its
                // amount.
                Destroy(item.gameObject);
            }
        }
        else if (item.transform.parent == uiTrading.tradingStorageLeft.transform)
        {
            Item item = Utility.Instantiate(this.item);
            item.Amount = 1;
            if (uiTrading.trader.storage.AddItem(item, false, false))
            {
                if (this.item.Amount > 1)
                    this.item.Amount--;
                else
                {
                    uiTrading.tradingStorageLeft.RemoveItem(this.item);
                    Destroy(this.item.gameObject);
                }

                uiTrading.Refresh();
            }
            else
            {
                Destroy(item.gameObject);
            }
        }
        else if (item.transform.parent == Global.code.Player.playerStorage.transform)
        {
            Item item = Utility.Instantiate(this.item);
            item.Amount = 1;
            if (uiTrading.tradingStorageRight.AddItem(item))
            {
                if (this.item.Amount > 1)
                    this.item.Amount--;
                else
                {
                    Global.code.Player.playerStorage.RemoveItem(this.item);
                    Destroy(this.item.gameObject);
                }

                uiTrading.Refresh();
            }
            else
            {
                Destroy(item.gameObject);
            }
        }
        else if (item.transform.parent == uiTrading.tradingStorageRight.transform)
        {
            Item item = Utility.Instantiate(this.item);
            item.Amount = 1;
            if (Global.code.Player.playerStorage.AddItem(item, false, false))
            {
                if (this.item.Amount > 1)
                    this.item.Amount--;
                else
                {
                    uiTrading.tradingStorageRight.RemoveItem(this.item);
                    Destroy(this.item.gameObject);
                }

                uiTrading.Refresh();
            }
            else
            {
                Destroy(item.gameObject);
            }
        }

        // Plays on every click that gets this far, whether or not a move succeeded.
        RM.code.PlayOneShot(RM.code.sndInventorySlotClick, 1f);
    }
}
