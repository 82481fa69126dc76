/*
 * Shows the item in one player equipment slot and handles drops onto it. Init resets the slot,
 * then shows the icon, armor value and a condition bar. The condition bar stays in sync through
 * the item's onConditionChanged event. That listener is removed on Reset, OnDisable and OnDestroy.
 * TryDropItem equips a dragged item whose slot type matches, sending any current item back to
 * storage. Otherwise it tries to combine the dragged item into the equipped one. It returns true
 * when the drop is handled and null when it is not.
 */
#nullable enable

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class UIEquipmentSlot : UIItemSlot, IDragItemHandler, IDropItemHandler
{
    [SerializeField]
    EquipmentSlotType equipmentSlotType;
    [SerializeField]
    PlayerEquipmentSlotType playerEquipmentSlotType;
    /// <summary>
    /// Placeholder graphic, shown only while the slot is empty.
    /// </summary>
    [SerializeField]
    GameObject whiteIcon;
    [SerializeField]
    private Image imgConditionBar;
    [SerializeField]
    private Transform conditionBarRoot;
    [SerializeField]
    private Text txtArmor;
    [SerializeField]
    private Transform txtArmorRoot;

    [SerializeField]
    GameObject indicator;
    public GameObject Indicator => indicator;
    bool _showTips;
    [SerializeField]
    private Image pfDraggingItemPhantom;

    protected override void OnDisable()
    {
        base.OnDisable();
        if (ThisItem)
            ThisItem.onConditionChanged.RemoveListener(RefreshConditionBar);
    }

    protected override void Reset()
    {
        // The listener is removed before base.Reset clears ThisItem, because after that the item
        // reference is gone and the subscription can no longer be undone.
        if (ThisItem)
            ThisItem.onConditionChanged.RemoveListener(RefreshConditionBar);
        base.Reset();
        Indicator.SetActive(false);
        icon.gameObject.SetActive(false);
        whiteIcon.SetActive(true);
        conditionBarRoot.gameObject.SetActive(false);
        txtArmorRoot.gameObject.SetActive(false);
    }

    public void Init(Item item)
    {
        Reset();

        // A null item leaves the slot in its empty state.
        if (!item)
            return;

        ThisItem = item;

        conditionBarRoot.gameObject.SetActive(ThisItem.showCondition);
        if (ThisItem.showCondition)
        {
            // Subscribes before the first refresh so later condition changes keep the bar current.
            ThisItem.onConditionChanged.AddListener(RefreshConditionBar);
            RefreshConditionBar(ThisItem);
        }

        icon.texture = ThisItem.icon;
        icon.gameObject.SetActive(true);
        whiteIcon.SetActive(false);

        // The armor label appears only for items with an Equipment component.
        if (ThisItem.TryGetComponent<Equipment>(out var equipment))
        {
            txtArmor.text = equipment.armor.ToString();
            txtArmorRoot.gameObject.SetActive(true);
        }
    }

    void RefreshConditionBar(Item item)
    {
        if (!item)
            return;
        imgConditionBar.fillAmount = item.ConditionPercentage;
    }

    public void OnDropSuccess(IDropItemHandler dropItemHandler)
    {
        // try to unequip equipment item
        Global.code.Player.UnequipItemSlot(playerEquipmentSlotType);
    }

    public override bool? TryDropItem(Item draggingItem)
    {
        // Only items made for this slot type can be equipped here. Any other item falls through to
        // the combine attempt.
        if (draggingItem.equipmentSlotType == equipmentSlotType)
        {
            // swap equip
            if (ThisItem)
            {
                // When swapping, the old item goes into the storage the dragged item came from,
                // taking its place there. Otherwise it goes into the player's storage.
                Global.code.Player.UnequipItemSlot(playerEquipmentSlotType);
                if (draggingItem.StorageBelongTo)
                    draggingItem.StorageBelongTo.AddItem(ThisItem, false, false);
                else
                    Global.code.Player.playerStorage.AddItem(ThisItem, false, false);
            }

            if (Global.code.Player.TryEquipItem(draggingItem, playerEquipmentSlotType))
            {
                // The dragged item leaves its storage only after it has been equipped.
                if (draggingItem.StorageBelongTo)
                    draggingItem.StorageBelongTo.RemoveItem(draggingItem);
                return true;
            }

            return null;
        }

        //Else
        if (ThisItem &&
            ThisItem.TryGetComponent<ICombineWithItem>(out var canCombineItem) &&
            canCombineItem.TryCombineWithItem(draggingItem, out var combineAmount))
        {
            //combine
            draggingItem.Amount -= combineAmount;
            return true;
        }

        return null;
    }

    void OnDestroy()
    {
        if (ThisItem)
            ThisItem.onConditionChanged.RemoveListener(RefreshConditionBar);
    }
}
