/*
 * Drop target that opens the split panel for the dragged item through ShowSplitPenal. It returns
 * true for any non-null item.
 */
#nullable enable

using UnityEngine;
using UnityEngine.EventSystems;

public sealed class UIInventorySplitItem : MonoBehaviour, IDropHandler, IDropItemHandler
{
    public GameObject GameObject => gameObject;

    public void OnDrop(PointerEventData eventData)
    {
        this.TryGetDraggingItemAndDrop(eventData);
    }

    public bool? TryDropItem(Item draggingItem)
    {
        if (!draggingItem)
            return null;
        Global.code.uiInventory.ShowSplitPenal(draggingItem);
        return true;
    }
}
