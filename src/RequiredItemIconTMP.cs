/*
 * Displays an item icon and a caller-supplied "owned/required" text with no check or colouring,
 * and shows the item's name as a tooltip on hover; Init must run before any hover because the
 * tooltip reads the stored item.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public sealed class RequiredItemIconTMP : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private Image imgItemIcon;
    [SerializeField] private TextMeshProUGUI tmpItemAmount;
    private Item _item;

    public void Init(Item item, int possessAmount, int requiredAmount)
    {
        _item = item;
        // The item's icon is a texture, so it is converted for the Image, which takes a sprite.
        imgItemIcon.sprite = item.icon.ConvertToSprite();
        tmpItemAmount.text = possessAmount.ToString() + "/" + requiredAmount.ToString();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Global.code.uiCombat.AddTooltip(_item.GetDisplayName());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Global.code.uiCombat.HideTooltip();
    }
}
