/*
 * Base for inventory slot UIs. It receives EventSystem pointer, drag and drop callbacks and
 * re-raises them as UnityEvents carrying the slot's item. While dragging, it shows a phantom image
 * that follows the mouse. Hovering shows item info, and leaving hides it. Drops go through
 * TryGetDraggingItemAndDrop, with each subclass deciding the outcome in TryDropItem: true for
 * handled, false for refused, null for not applicable. Reset removes every runtime listener, so
 * whoever sets up a slot has to add listeners again after each reset.
 */
#nullable enable

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;


//provide basic functions,such as drag
//provide virtual and callback function,such as onpointerclick
public abstract class UIItemSlot : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IDropHandler,
    IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IDragItemHandler, IDropItemHandler
{
    [SerializeField]
    [Header("UI")]
    protected Button btnSlot = null!;
    [SerializeField]
    protected RawImage icon = null!;

    [Header("Events")]
    public UnityEvent<PointerEventData, Item?> onPointerLeftClickEvent = null!;
    public UnityEvent<PointerEventData, Item?> onPointerRightClickEvent = null!;
    public UnityEvent<PointerEventData, Item?> onBeginDragEvent = null!;
    public UnityEvent<PointerEventData, Item?> onEndDragEvent = null!;
    public UnityEvent<PointerEventData, Item?> onDragEvent = null!;
    public UnityEvent<PointerEventData, Item?> onDropEvent = null!;

    /// <summary>
    /// The item this slot currently shows, or null when it is empty.
    /// </summary>
    protected Item? ThisItem { get; set; }
    public Image? DraggingItemPhantom { get; set; }

    protected virtual void OnDisable()
    {
        // Destroys a leftover phantom if the slot is disabled mid-drag, so it does not stay on
        // screen.
        if (DraggingItemPhantom && DraggingItemPhantom.gameObject)
        {
            Destroy(DraggingItemPhantom.gameObject);
        }
    }

    protected virtual void Reset()
    {
        ThisItem = null;
        icon.gameObject.SetActive(false);
        // RemoveAllListeners clears only listeners added from code, not ones set in the Inspector.
        ClearAllUnityEventListeners();
    }

    protected virtual void ClearAllUnityEventListeners()
    {
        onPointerLeftClickEvent.RemoveAllListeners();
        onPointerRightClickEvent.RemoveAllListeners();
        onBeginDragEvent.RemoveAllListeners();
        onEndDragEvent.RemoveAllListeners();
        onDragEvent.RemoveAllListeners();
        onDropEvent.RemoveAllListeners();
    }

    //Callback for render
    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // A drag started while the right mouse button is held is ignored completely: no event
        // fires and DraggingItem stays unchanged.
        if (InputManager.IsHoldingMouseRight()) return;
        onBeginDragEvent?.Invoke(eventData, ThisItem);
        // Set even when the slot is empty, in which case it becomes null and no phantom is made.
        DraggingItem = ThisItem;

        if (!ThisItem)
            return;

        // The phantom is parented to the inventory UI so it draws inside that canvas.
        DraggingItemPhantom =
            Instantiate(RM.code.PrefabDraggingItemPhantom, Global.code.uiInventory.transform);
        DraggingItemPhantom!.sprite = ThisItem!.icon.ConvertToSprite();
        ThisItem.onDragItem?.Invoke();
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        onEndDragEvent?.Invoke(eventData, ThisItem);
        DraggingItem = null;
        // Phantom is destroyed on every drag end, whether or not a drop succeeded.
        if (DraggingItemPhantom)
        {
            Destroy(DraggingItemPhantom.gameObject);
        }
    }

    // callback for render mouse
    public virtual void OnDrag(PointerEventData eventData)
    {
        if (!ThisItem)
            return;
        DraggingItemPhantomFollowMouse();

        void DraggingItemPhantomFollowMouse()
        {
            if (!DraggingItemPhantom) return;
            DraggingItemPhantom!.transform.position = InputManager.Instance.GetMousePosition();
        }
    }

    public virtual void OnDrop(PointerEventData eventData)
    {
        // Runs the drop first. ThisItem below is read afterwards, so it can already be the newly
        // placed item.
        this.TryGetDraggingItemAndDrop(eventData);

        if (ThisItem)
            ThisItem.onDropItem?.Invoke();
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        ShowInfoIfHasItem();

        void ShowInfoIfHasItem()
        {
            if (!ThisItem)
                return;

            Global.code.uiInventory.ShowInfo(ThisItem);
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        //Reset button apparance and status
        btnSlot.OnDeselect(eventData);
        Global.code.uiInventory.HideInfo();
    }

    // virtual event
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // Left and right checks are independent, so each event fires only for its own button.
        if (InputManager.IsMouseLeftClicked(eventData))
            onPointerLeftClickEvent?.Invoke(eventData, ThisItem);
        if (InputManager.IsMouseRightClicked(eventData))
            onPointerRightClickEvent?.Invoke(eventData, ThisItem);
    }

    // not only itemslot
    public Item? DraggingItem { set; get; }
    public GameObject GameObject => gameObject;

    private void MovePhantomToMouse()
    {
        if (!DraggingItemPhantom) return;
        DraggingItemPhantom!.transform.position = InputManager.Instance.GetMousePosition();
    }

    public abstract bool? TryDropItem(Item draggingItem);
}

public static class UIItemSlotHelper
{
    /// <summary>
    /// Holsters the current weapon when the dragged item's transform is the one in the player's
    /// hand.
    /// </summary>
    public static void HolsterPlayerWeaponIfItemIsDragged(PointerEventData eventData, Item? draggingItem)
    {
        if (Global.code.Player.weaponInHand && Global.code.Player.weaponInHand.transform == draggingItem.transform)
        {
            PlayerWeapons.code.HolsterCurrentWeapon();
        }
    }
}
