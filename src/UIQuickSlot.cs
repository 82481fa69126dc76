/*
 * Storage slot with a selection highlight. Select and Deselect only toggle the indicator; display
 * and drop handling come from UIInventoryStorageSlot.
 */
#nullable enable

using UnityEngine;
using UnityEngine.UI;

public sealed class UIQuickSlot : UIInventoryStorageSlot
{
    [SerializeField]
    [Header("Selection Indicator")]
    Image imgSelectionIndicator = null!;

    public void Select()
    {
        imgSelectionIndicator.gameObject.SetActive(true);
    }

    public void Deselect()
    {
        imgSelectionIndicator.gameObject.SetActive(false);
    }
}
