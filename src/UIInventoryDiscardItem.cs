/*
 * Drop target that discards the dragged item. It spawns a discarded copy one unit in front of the
 * camera and holsters the item if it is the weapon in hand. Then it removes the item from its
 * storage and destroys its object.
 */
#nullable enable

using UnityEngine;
using UnityEngine.EventSystems;

public sealed class UIInventoryDiscardItem : MonoBehaviour, IDropHandler, IDropItemHandler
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

        var playerTransform = RPGCamera.code.transform;
        Mainframe.code.M_GlobalData.SpawnDiscardedItem(draggingItem, playerTransform.position + playerTransform.forward);
        if (Global.code.Player.weaponInHand && Global.code.Player.weaponInHand.transform == draggingItem.transform)
        {
            PlayerWeapons.code.HolsterCurrentWeapon();
        }

        if (draggingItem.StorageBelongTo)
            draggingItem.StorageBelongTo.RemoveItem(draggingItem);
        // DestroyImmediate removes the object now instead of at the end of the frame.
        DestroyImmediate(draggingItem.gameObject);
        return true;
    }
}
