/*
 * Buy/sell panel for one trader: Open stores the trader and rebuilds, listing every non-null
 * trader item as a buy icon and every sellable player item as a sell icon. Close clears the
 * trader, so Refresh needs Open to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBuy : MonoBehaviour
{
    public Transform buyGroup;
    public Transform sellGroup;

    public Transform buyIconPreafab;
    public Transform sellIconPreafab;

    public Trader trader;
    public Text txtBalance;
    public RawImage iconProtrait;

    public void Open(Trader _trader)
    {
        trader = _trader;

        gameObject.SetActive(true);
        Refresh();
    }

    public void Close()
    {
        gameObject.SetActive(false);
        trader = null;

        Global.code.uiCombat.HideTooltip();
        Global.code.uiCombat.HideInfo();
    }

    public void Refresh()
    {
        // Destroy is deferred to the end of the frame, so old icons stay in the groups alongside
        // the new ones until then.
        foreach (Transform t in buyGroup)
            Destroy(t.gameObject);

        foreach (Transform t in sellGroup)
            Destroy(t.gameObject);

        foreach (Item item in trader.storage.Items)
        {
            if (item)
            {
                Transform icon = Instantiate(buyIconPreafab);
                icon.SetParent(buyGroup);
                // SetParent keeps world scale by default, so local scale is set back to one after
                // parenting.
                icon.localScale = Vector3.one;
                icon.GetComponent<BuyIcon>().Initiate(item);
            }
        }

        foreach (Item item in Global.code.Player.playerStorage.Items)
        {
            if (item && item.canBeSold)
            {
                Transform icon = Instantiate(sellIconPreafab);
                icon.SetParent(sellGroup);
                icon.localScale = Vector3.one;
                // Sell icons are initialised through the same BuyIcon component as buy icons.
                icon.GetComponent<BuyIcon>().Initiate(item);
            }
        }
    }
}
