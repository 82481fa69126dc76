/*
 * Drop target that splits a combined item apart. Items without ICombineWithItem are ignored with
 * null, and false means nothing could be separated. Otherwise the separated item goes into the
 * player's storage.
 */
#nullable enable

using UnityEngine;
using UnityEngine.EventSystems;

public sealed class UIInventorySeparateCombinedItem : MonoBehaviour, IDropHandler, IDropItemHandler
{
    public GameObject GameObject => gameObject;

    public void OnDrop(PointerEventData eventData)
    {
        this.TryGetDraggingItemAndDrop(eventData);
    }

    public bool? TryDropItem(Item draggingItem)
    {
        if (!draggingItem.TryGetComponent<ICombineWithItem>(out var item))
            return null;
        var newItem = item.SeparatedCombinedItem();
        if (!newItem)
            return false;
        Global.code.Player.playerStorage.AddItem(newItem, false, false);
        return null;
    }
}
