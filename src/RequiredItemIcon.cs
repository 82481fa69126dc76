/*
 * Shows one required item's icon with an owned/required count, colours the count by whether the
 * player has enough, and shows the item's name as a tooltip while the pointer is over it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RequiredItemIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Item item;
    public RawImage Icon;
    public Text CountTxt;

    /// <summary>
    /// Returns whether the player owns at least count; e.g. owning 3 of 5 shows "3/5" in red and
    /// returns false, while owning 5 of 5 shows green and returns true.
    /// </summary>
    public bool InitIcon(Item _item, int count)
    {
        item = _item;
        Icon.texture = item.icon;
        CountTxt.text = Global.code.Player.GetItemAmountByID(item.ItemID) + "/" + count;
        if (count > Global.code.Player.GetItemAmountByID(item.ItemID))
        {
            CountTxt.color = new Color(1, 0.2f, 0.2f);
            return false;
        }
        CountTxt.color = Color.green;
        return true;
    }

    public void Hover()
    {
        Global.code.uiCombat.AddTooltip(item.GetDisplayName());
    }

    public void Unhover()
    {
        Global.code.uiCombat.HideTooltip();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Global.code.uiCombat.AddTooltip(item.GetDisplayName());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Global.code.uiCombat.HideTooltip();
    }
}
