/*
 * Fills one shop entry from an Item: Initiate keeps the item and copies its display name,
 * description, icon texture, price and amount into the bound UI elements.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyIcon : MonoBehaviour
{
    public RawImage icon;
    public Text txtName;
    public Text txtDescription;
    public Text txtPrice;
    public Text txtAmount;
    public Button buttonBuy;
    public Item item;

    public void Initiate(Item _item)
    {
        item = _item;
        txtName.text = item.GetDisplayName();
        txtDescription.text = item.GetDisplayDescription();
        icon.texture = item.icon;
        // The amount gets an "x" prefix, so an item with Amount 3 shows "x3".
        txtAmount.text = "x" + item.Amount.ToString();
        txtPrice.text = item.GetPrice().ToString();
    }

    public void Buy()
    {

    }

    public void Sell()
    {

    }
}
