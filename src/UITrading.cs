/*
 * Runs the trading screen between the local player and a Trader. Open stores the trader, and
 * Refresh binds each slot group to a storage: the player's backpack, the trader's stock, the
 * trader's offer on the left and the player's offer on the right. Refresh then prices both offers,
 * picks the trader's reply from the balance, and enables Deal only when the balance is zero or
 * more. ButtonDeal gives the left items to the player and destroys the right ones.
 * ButtonResetTrading, which Close also runs, returns each offer to its owner.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITrading : MonoBehaviour
{
    public Transform tradingLeftSlotGroup;
    public Transform tradingRightSlotGroup;
    public Transform traderItemIconGroup;
    public Transform backpackItemIconGroup;
    public Trader trader;
    public TradingStorage tradingStorageLeft;
    public TradingStorage tradingStorageRight;
    public Text txtBalance;
    public Text txtTraderDialog;
    private float balance;
    public Button buttonDeal;
    public RawImage iconProtrait;
    private float costTrader;
    private float costPlayer;
    private Item selectedItem;

    public void Open(Trader _trader)
    {
        trader = _trader;
        gameObject.SetActive(true);
        iconProtrait.texture = _trader.GetComponent<NPC>().icon;
        Refresh();
        // The wishlist is hidden while trading and shown again in Close.
        Global.code.uiCombat.wishlistGroup.gameObject.SetActive(false);
    }

    public void Close()
    {
        // Items are returned only while a trader is set, since the reset needs trader.storage.
        if (trader)
        {
            ButtonResetTrading();
        }

        gameObject.SetActive(false);
        trader = null;
        Global.code.uiCombat.HideTooltip();
        Global.code.uiCombat.HideInfo();
        Global.code.uiCombat.wishlistGroup.gameObject.SetActive(true);
    }

    public void Refresh()
    {
        for (int i = 0; i < backpackItemIconGroup.childCount; i++)
        {
            backpackItemIconGroup.GetChild(i).GetComponent<TradingSlot>().Initiate(Global.code.Player.playerStorage, i);
        }

        // Without a trader only the backpack is rebound; the offers, prices and Deal button keep
        // their last state.
        if (trader)
        {
            for (int i = 0; i < traderItemIconGroup.childCount; i++)
            {
                traderItemIconGroup.GetChild(i).GetComponent<TradingSlot>().Initiate(trader.storage, i);
            }

            for (int i = 0; i < tradingLeftSlotGroup.childCount; i++)
            {
                tradingLeftSlotGroup.GetChild(i).GetComponent<TradingSlot>().Initiate(tradingStorageLeft, i);
            }

            for (int i = 0; i < tradingRightSlotGroup.childCount; i++)
            {
                tradingRightSlotGroup.GetChild(i).GetComponent<TradingSlot>().Initiate(tradingStorageRight, i);
            }

            costTrader = 0;
            costPlayer = 0;
            foreach (Item item in tradingStorageLeft.Items)
            {
                if (item)
                {
                    // Trader items count double, truncated to int: a price of 12.7 gives (int)25.4
                    // = 25.
                    costTrader += (int)(item.GetPrice() * 2f);
                }
            }

            foreach (Item item in tradingStorageRight.Items)
            {
                if (item)
                {
                    costPlayer += item.GetPrice();
                }
            }

            // The trader keeps a margin of 5. A player offer worth 40 against trader items
            // totalling 30 gives 40 - (30 + 5) = 5, which falls in the "Fine" band and enables
            // Deal.
            balance = costPlayer - (costTrader + 5);
            print("Player货的价值" + costPlayer + "   商人货的价值" + costTrader);

            bool canDeal = false;
            // The one-sided cases are checked first, so an offer with items on only one side never
            // reaches the balance bands and Deal stays disabled.
            if (costTrader == 0 && costPlayer == 0)
            {
                txtTraderDialog.text = "Let's trade.";
            }
            else if (costTrader == 0 && costPlayer != 0)
            {
                txtTraderDialog.text = "What do you want to exchange?";
            }
            else if (costTrader != 0 && costPlayer == 0)
            {
                txtTraderDialog.text = "And, what can you offer me?";
            }
            else if (balance < -70)
            {
                txtTraderDialog.text = "Get lost!";
            }
            else if (balance < -50)
            {
                txtTraderDialog.text = "No deal!";
            }
            else if (balance < -20)
            {
                txtTraderDialog.text = "Not enough.";
            }
            else if (balance < 0)
            {
                txtTraderDialog.text = "I need more than that.";
            }
            else if (balance < 10)
            {
                txtTraderDialog.text = "Fine, we can have a deal.";
                canDeal = true;
            }
            else if (balance < 20)
            {
                txtTraderDialog.text = "Not bad!";
                canDeal = true;
            }
            else if (balance >= 20)
            {
                txtTraderDialog.text = "Great stuff!";
                canDeal = true;
            }

            buttonDeal.interactable = canDeal;
        }

        Global.code.uiCombat.RefreshQuickSlot();
    }

    public void ShowInfo(Item item)
    {
        Global.code.uiCombat.ShowInfo(item, null, false);
        Refresh();
    }

    public void HideInfo()
    {
        Global.code.uiCombat.HideInfo();
    }

    public void ButtonDeal()
    {
        // Each item from the trader's offer is reactivated, added to the player's storage and
        // removed from the offer.
        foreach (Item item in tradingStorageLeft.Items)
        {
            if (item)
            {
                item.gameObject.SetActive(true);
                Global.code.Player.playerStorage.AddItem(item, true, false);
                tradingStorageLeft.RemoveItem(item);
            }
        }

        // The player's offered items are destroyed rather than moved to the trader. A destroyed
        // Unity object tests false, so the Refresh that follows skips them.
        for (int i = 0; i < tradingStorageRight.Items.Length; i++)
        {
            if (tradingStorageRight.Items[i])
            {
                DestroyImmediate(tradingStorageRight.Items[i].gameObject);
            }
        }

        Refresh();
    }

    public void ButtonResetTrading()
    {
        foreach (Item item in tradingStorageRight.Items)
        {
            if (item)
            {
                Global.code.Player.playerStorage.AddItem(item, false, false);
                tradingStorageRight.RemoveItem(item);
            }
        }

        // Left-side items go back to the trader's storage, while right-side items above go back to
        // the player.
        foreach (Item item in tradingStorageLeft.Items)
        {
            if (item)
            {
                trader.storage.AddItem(item, false, false);
                tradingStorageLeft.RemoveItem(item);
            }
        }

        Refresh();
    }
}
