/*
 * Extension that lets a drop target take the item being dragged from a pointer event, offer it to
 * its own TryDropItem, and report success or failure back to the drag source.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public static class DropItemHandlerExtension
{
    public static bool TryGetDraggingItemAndDrop(this IDropItemHandler dropHandler, PointerEventData eventData)
    {
        if (!DragItemHandlerHelper.TryGetDragItemHandler(eventData, out var dragItemHandler))
        {
            return false;
        }

        var draggingItem = dragItemHandler.DraggingItem;
        if (!draggingItem)
        {
            return false;
        }

        //Drop Success, Failed or Partial Success
        var result = dropHandler.TryDropItem(draggingItem);
        // A null result means partial success: neither callback runs. The method still returns
        // true, because true only means an item was found and offered.
        if (result.HasValue)
        {
            if (result.Value)
            {
                dragItemHandler.OnDropSuccess(dropHandler);
            }
            else
            {
                dragItemHandler.OnDropFailed(dropHandler);
            }
        }

        return true;
    }
}
