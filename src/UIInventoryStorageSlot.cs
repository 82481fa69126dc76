/*
 * Shows one index of a Storage as an inventory slot and resolves drops onto it. Init binds the
 * storage and index and hides slots past the storage capacity. It then shows the icon, an "x"
 * amount label, a condition bar, and badges for blueprint, broken, trophy and sellable items.
 * TryDropItem tries these in order: refuse if the storage forbids puts, move into an empty slot,
 * combine through ICombineWithItem, merge matching stacks, and swap between storages. It returns
 * true when handled, false when refused, and null when nothing applies.
 */
#nullable enable

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

public class UIInventoryStorageSlot : UIItemSlot
{
    [SerializeField]
    [Header("UI")]
    protected TextMeshProUGUI tmpAmount;
    [SerializeField]
    [Header("Condition Bar")]
    private Image imgConditionBar;
    [SerializeField]
    private Transform conditionBarRoot;
    [SerializeField]
    [Header("Icons")]
    private GameObject brokenIcon;
    [SerializeField]
    private GameObject blueprintIcon;
    [SerializeField]
    private GameObject trophyIcon;
    [SerializeField]
    private GameObject sellIcon;

    /// <summary>
    /// Assigned in Init. TryDropItem reads it, so Init must run first.
    /// </summary>
    Storage _storageBelongTo = null!;
    int _slotIndex;

    public Item? Item => ThisItem;

    protected override void OnDisable()
    {
        base.OnDisable();
        if (ThisItem)
            ThisItem.onConditionChanged.RemoveListener(RefreshConditionBar);
    }

    protected override void Reset()
    {
        if (ThisItem)
            ThisItem.onConditionChanged.RemoveListener(RefreshConditionBar);
        base.Reset();
        tmpAmount.gameObject.SetActive(false);
        imgConditionBar.fillAmount = 0f;
        conditionBarRoot.gameObject.SetActive(false);
        trophyIcon.SetActive(false);
        brokenIcon.SetActive(false);
        blueprintIcon.SetActive(false);
        sellIcon.SetActive(false);
    }

    public void Init(Storage storage, int index)
    {
        Reset();
        _storageBelongTo = storage;
        _slotIndex = index;

        // Slots at or past capacity are hidden: with MaxItemsAmount 20, indices 20 and up are
        // switched off.
        if (index >= _storageBelongTo.MaxItemsAmount)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        var thisItem = storage.Items[index];
        // An empty index keeps the cleared state that Reset set.
        if (!thisItem)
            return;

        ThisItem = thisItem;

        conditionBarRoot.gameObject.SetActive(ThisItem.showCondition);
        if (ThisItem.showCondition)
        {
            ThisItem.onConditionChanged.AddListener(RefreshConditionBar);
            RefreshConditionBar(ThisItem);
        }

        icon.gameObject.SetActive(true);
        icon.texture = ThisItem.icon;
        tmpAmount.gameObject.SetActive(true);
        tmpAmount.text = "x" + ThisItem.Amount.ToString();

        if (ThisItem.TryGetComponent<Blueprint>(out var _blueprint))
        {
            blueprintIcon.SetActive(true);
        }

        if (ThisItem.TryGetComponent<BrokeItem>(out var _brokeItem))
        {
            brokenIcon.SetActive(true);
        }

        if (ThisItem.trophy)
        {
            trophyIcon.SetActive(true);
        }

        if (ThisItem.canBeSold)
        {
            sellIcon.SetActive(true);
        }
    }

    void RefreshConditionBar(Item item)
    {
        if (!item)
            return;
        imgConditionBar.fillAmount = item.ConditionPercentage;
    }

    public override bool? TryDropItem(Item draggingItem)
    {
        // false refuses the drop outright. null is kept for drops that simply match no case.
        if (!_storageBelongTo.isPutItemAllowed)
            return false;
        //if no current item
        if (!ThisItem)
        {
            //plus to here
            if (draggingItem.StorageBelongTo)
                draggingItem.StorageBelongTo.RemoveItemAtIndex(draggingItem.SlotIndex, false);
            _storageBelongTo.AddItemToIndex(draggingItem, _slotIndex);
            return true;
        }

        //Else

        if (ThisItem.TryGetComponent<ICombineWithItem>(out var canCombineItem) &&
            canCombineItem.TryCombineWithItem(draggingItem, out var combineAmount))
        {
            //combine
            draggingItem.Amount -= combineAmount;
            return true;
        }

        if (ThisItem.IsSameItem(draggingItem) &&
            ThisItem.AvailableStackAmount > 0)
        {
            //combine
            int remain = Mathf.Min(draggingItem.Amount, ThisItem.AvailableStackAmount);
            ThisItem.Amount += remain;
            draggingItem.Amount -= remain;
            return true;
        }

        if (ThisItem.StorageBelongTo && draggingItem.StorageBelongTo)
        {
            //swap
            Storage oldStorage = draggingItem.StorageBelongTo;
            int oldIndex = draggingItem.SlotIndex;
            ThisItem.StorageBelongTo.AddItemToIndex(draggingItem,
                _slotIndex);
            oldStorage.AddItemToIndex(ThisItem, oldIndex);

            return true;
        }

        //give up trying to put that item

        return null;
    }
}
