/*
 * Drives the furnace prompt: it toggles the put-ore, take-ingot and add-fuel groups from the
 * furnace's state and lists the player's ore in a horizontal scroll view. Each Refresh caches the
 * furnace, updates the wood text, then rebuilds one content item per configured ore the player
 * holds and re-marks the selection. FurnaceSelectedItemIndex wraps out-of-range values and
 * reselects, which also scrolls the content toward the selected item; CurrentFurnaceSelectedItem
 * returns that item's Item.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public sealed partial class InteractableIndicatorFurnace : InteractionIndicator
{
    [SerializeField]
    private InteractionIndicatorHorizontalScrollViewContentItem pfInteractionIndicatorHorizontalScrollViewContentItem;
    [SerializeField]
    private GameObject scrollViewGroup;
    [SerializeField]
    private RectTransform scrollViewContentRoot;
    [SerializeField]
    private RectTransform scrollView;
    [SerializeField]
    private GameObject putOreGroupRoot;
    [SerializeField]
    private GameObject takeIngotGroupRoot;
    [SerializeField]
    private GameObject addFuelGroupRoot;
    [SerializeField]
    private TextMeshProUGUI tmpAddFuel;
    [SerializeField]
    private LocalizeStringEvent localizedStringEventAddFuel;
    [SerializeField]
    private List<Item> oreItems;

    /// <summary>
    /// Setter wraps: below 0 goes to the last item, or to 0 with an empty list, and past the end
    /// goes to 0; with 3 items, -1 becomes 2 and 3 becomes 0.
    /// </summary>
    public int FurnaceSelectedItemIndex
    {
        get => _selectedItemIndex;
        set
        {
            if (value < 0)
            {
                if (_scrollViewContentItems.Count > 0)
                {
                    _selectedItemIndex = _scrollViewContentItems.Count - 1;
                }
                else
                {
                    _selectedItemIndex = 0;
                }
            }
            else if (value > _scrollViewContentItems.Count - 1)
            {
                _selectedItemIndex = 0;
            }
            else
            {
                _selectedItemIndex = value;
            }

            RefreshFurnaceSelectedItem();
        }
    }

    /// <summary>
    /// Backing index; it may exceed the list after a rebuild until RefreshFurnaceSelectedItem
    /// resets it to 0.
    /// </summary>
    private int _selectedItemIndex;

    /// <summary>
    /// Cached by Refresh for the wood properties.
    /// </summary>
    private Furnace _furnace;

    /// <summary>
    /// Rebuilt on every scroll-view refresh; oreItems must not repeat an Item, since Dictionary.Add
    /// throws on a duplicate key.
    /// </summary>
    private readonly Dictionary<Item, int> _oreItemAmountDict = new Dictionary<Item, int>();
    private readonly List<InteractionIndicatorHorizontalScrollViewContentItem> _scrollViewContentItems = new List<InteractionIndicatorHorizontalScrollViewContentItem>();

    /// <summary>
    /// Reads 0 when no furnace is cached or its network object is not valid; the capacity property
    /// below does the same.
    /// </summary>
    private int FurnaceWoodAmount
    {
        get
        {
            if (!_furnace)
            {
                return 0;
            }

            if (!_furnace.Object.IsValid)
            {
                return 0;
            }

            return _furnace.WoodAmount;
        }
    }

    private int FurnaceWoodCapacity
    {
        get
        {
            if (!_furnace)
            {
                return 0;
            }

            if (!_furnace.Object.IsValid)
            {
                return 0;
            }

            return _furnace.woodCapacity;
        }
    }

    private void RefreshFurnaceScrollViewContent()
    {
        _oreItemAmountDict.Clear();

        foreach (var oreItem in oreItems)
        {
            _oreItemAmountDict.Add(oreItem, Global.code.Player.GetItemAmountByID(oreItem.ItemID));
        }

        // Old items are destroyed and the list is cleared so the list matches the new children;
        // ores with an amount of zero or less get no item.
        scrollViewContentRoot.DestroyAllChildren();
        _scrollViewContentItems.Clear();
        foreach (var itemAmount in _oreItemAmountDict)
        {
            if (itemAmount.Value <= 0)
                continue;

            var item = Instantiate(pfInteractionIndicatorHorizontalScrollViewContentItem, scrollViewContentRoot);
            item.Init(itemAmount.Key, itemAmount.Key.icon, itemAmount.Value, false);

            _scrollViewContentItems.Add(item);
        }
        RefreshFurnaceSelectedItem();
    }

    private void RefreshFurnaceSelectedItem()
    {
        // With no items there is nothing to mark, and the scroll position is left unchanged.
        if (_scrollViewContentItems.Count <= 0)
            return;

        foreach (var scrollViewContentItem in _scrollViewContentItems)
        {
            scrollViewContentItem.SetSelected(false);
        }

        // An index left over from a longer list falls back to the first item.
        if (_selectedItemIndex >= _scrollViewContentItems.Count)
        {
            _selectedItemIndex = 0;
        }
        _scrollViewContentItems[_selectedItemIndex].SetSelected(true);

        //是否需要移动scroll content position
        var contentWidth = scrollViewContentRoot.rect.width;
        float maskWidth = scrollView.sizeDelta.x;
        if (contentWidth < maskWidth)
        {
            scrollViewContentRoot.localPosition = new Vector3(0, scrollViewContentRoot.localPosition.y, scrollViewContentRoot.localPosition.z);
            return;
        }

        Vector3 localPos = scrollViewContentRoot.localPosition;
        float newContentXPos = 0;
        // Position is proportional to the index: 4 items, sizeDelta.x 300 and index 3 give x = 300
        // * -3/3 = -300; a single item stays at 0, which avoids dividing by zero.
        if (_scrollViewContentItems.Count > 1)
        {
            newContentXPos = scrollViewContentRoot.sizeDelta.x * (-1f * _selectedItemIndex / (_scrollViewContentItems.Count - 1));
        }
        scrollViewContentRoot.localPosition = new Vector3(newContentXPos, localPos.y, localPos.z);
    }

    /// <summary>
    /// Returns null when the index is not below the item count, including an empty list.
    /// </summary>
    public Item CurrentFurnaceSelectedItem
    {
        get
        {
            if (_scrollViewContentItems.Count > _selectedItemIndex)
            {
                return _scrollViewContentItems[_selectedItemIndex].Item;
            }

            return null;
        }
    }

    public void RefreshFurnaceWoodAmount()
    {
        // The add-fuel prompt shows only while the furnace has room for more wood.
        addFuelGroupRoot.SetActive(FurnaceWoodAmount < FurnaceWoodCapacity);
        // With no valid furnace both values read 0, giving 0/0 and a hidden add-fuel group.
        tmpAddFuel.text = $"{FurnaceWoodAmount}/{FurnaceWoodCapacity}";
    }

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        Furnace furnace = interaction.root.GetComponent<Furnace>();
        _furnace = furnace;

        // An ItemOnPlate of 0 shows the ore group and scroll view; otherwise HasItemToTake shows
        // take-ingot, and if neither holds all three hide. Nothing is toggled without a network
        // object, but the ore list is still rebuilt.
        if (furnace.Object)
        {
            RefreshFurnaceWoodAmount();

            if (furnace.ItemOnPlate == 0)
            {
                putOreGroupRoot.SetActive(true);
                scrollViewGroup.SetActive(true);
                takeIngotGroupRoot.SetActive(false);

            }
            else if (furnace.HasItemToTake)
            {
                putOreGroupRoot.SetActive(false);
                scrollViewGroup.SetActive(false);
                takeIngotGroupRoot.SetActive(true);
            }
            else
            {
                putOreGroupRoot.SetActive(false);
                takeIngotGroupRoot.SetActive(false);
                scrollViewGroup.SetActive(false);
            }
        }

        RefreshFurnaceScrollViewContent();
    }
}
