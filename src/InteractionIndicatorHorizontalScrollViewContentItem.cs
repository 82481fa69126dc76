/*
 * One entry in a horizontal scroll view: an item icon, its amount shown as "x{amount}", and a
 * selection marker the owner toggles.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class InteractionIndicatorHorizontalScrollViewContentItem : MonoBehaviour
{
    [SerializeField] private RawImage icon;
    [SerializeField] private TextMeshProUGUI tmpAmount;

    [SerializeField] private GameObject selectionIndicator;

    /// <summary>
    /// Not serialized, so it is set only at runtime by Init.
    /// </summary>
    [System.NonSerialized] public Item Item;

    public void Init(Item item, Texture2D iconSprite, int amount, bool isSelected = false)
    {
        Item = item;
        icon.texture = iconSprite;
        tmpAmount.text = $"x{amount}";
        selectionIndicator.SetActive(isSelected);
    }

    public void SetSelected(bool isSelected)
    {
        selectionIndicator.SetActive(isSelected);
    }
}
