/*
 * Defines the contract for UI components that drag an item, with empty default drop callbacks.
 * Helpers find that component on the pointer's drag object from an event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public interface IDragItemHandler
{
    Item DraggingItem { get; set; }

    Image DraggingItemPhantom { get; set; }

    void OnDropFailed(IDropItemHandler dropItemHandler)
    {
    }

    void OnDropSuccess(IDropItemHandler dropItemHandler)
    {
    }
}

public static class DragItemHandlerHelper
{
    public static bool TryGetDragItemHandler(PointerEventData eventData, out IDragItemHandler dragItemHandler)
    {
        dragItemHandler = null;

        // False when the event is null, nothing is being dragged, or the dragged object has no
        // IDragItemHandler component.
        return eventData != null
            && eventData.pointerDrag
            && eventData.pointerDrag.TryGetComponent(out dragItemHandler);
    }

    public static bool TryGetDraggingItem(PointerEventData eventData, out Item item)
    {
        item = null;
        if (!TryGetDragItemHandler(eventData, out var dragItemHandler))
        {
            return false;
        }

        item = dragItemHandler.DraggingItem;

        return item;
    }
}
