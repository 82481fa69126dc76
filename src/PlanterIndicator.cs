/*
 * Drives the planter's interaction prompt. Refresh reads the planter's plantable prefabs and
 * networked state, then shows the seed-planting selector, the take-item tip, or neither. It then
 * rebuilds a horizontal list of the seeds the player owns. That list lives in
 * _planterContentItems. The selected index wraps at both ends through PlanterSelectedItemIndex,
 * whose setter highlights the chosen entry and scrolls the content to it.
 */
using System.Collections.Generic;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

public sealed class PlanterIndicator : InteractionIndicator
{
    [SerializeField] private GameObject planterSelectionGroup;
    [SerializeField] private GameObject planterTipPlantSeed;
    [SerializeField] private GameObject planterTipTakeItem;
    [SerializeField] private GameObject planterTipTakeItemKeyGroup;
    [SerializeField] private LocalizeStringEvent textPlanterTakeItem;
    [SerializeField] private GameObject imagePlanterTakeItem;

    [SerializeField] private RectTransform planterScrollView;
    [SerializeField] private RectTransform planterContent;
    [SerializeField] private InteractionIndicatorHorizontalScrollViewContentItem pfInteractionIndicatorHorizontalScrollViewContentItem;

    /// <summary>
    /// Null when the list is empty or the index is past its end; otherwise the item of the
    /// highlighted entry.
    /// </summary>
    public Item CurrentPlanterSelectedItem =>
        _planterContentItems.Count <= _planterSelectedItemIndex ? null : _planterContentItems[_planterSelectedItemIndex]?.Item;

    /// <summary>
    /// Rebuilt on every refresh from the player's inventory counts. Only items with a positive
    /// count become list entries.
    /// </summary>
    private readonly Dictionary<Item, int>
        _plantItemAmountDict = new Dictionary<Item, int>(); //Item, Amount (IsOwned)

    private readonly List<InteractionIndicatorHorizontalScrollViewContentItem>
        _planterContentItems = new List<InteractionIndicatorHorizontalScrollViewContentItem>();

    private List<Item> _plantableItems;

    private int _planterSelectedItemIndex;

    public int PlanterSelectedItemIndex
    {
        get => _planterSelectedItemIndex;
        set
        {
            // Wraps around: going below 0 jumps to the last entry (for example, -1 with 4 entries
            // gives 3), going past the end returns to 0, and an empty list stays at 0.
            if (value < 0)
            {
                if (_planterContentItems.Count > 0)
                {
                    _planterSelectedItemIndex = _planterContentItems.Count - 1;
                }
                else
                {
                    _planterSelectedItemIndex = 0;
                }
            }
            else if (value > _planterContentItems.Count - 1)
            {
                _planterSelectedItemIndex = 0;
            }
            else
            {
                _planterSelectedItemIndex = value;
            }

            RefreshPlanterSelectedItem();
        }
    }

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        var planter = interaction.root.GetComponent<Planter>();

        var planterItemList = new List<Item>();
        // Converts the planter's plantable objects into their Item components for the amount
        // lookup below.
        foreach (var seed in planter.plantableItems)
        {
            planterItemList.Add(seed.GetComponent<Item>());
        }

        _plantableItems = planterItemList;

        // The prompt checks below run only once the planter's network object exists and is valid.
        // The seed list is rebuilt either way.
        bool isValid = planter.Object && planter.Object.IsValid;
        if (isValid)
        {
            switch (planter.SeedPlanted)
            {
                case 0:
                    planterTipPlantSeed.SetActive(true);
                    planterSelectionGroup.SetActive(true);
                    planterTipTakeItem.SetActive(false);
                    break;
                default:
                {
                    if (planter.HasItemToTake)
                    {
                        planterTipPlantSeed.SetActive(false);
                        planterSelectionGroup.SetActive(false);
                        planterTipTakeItem.SetActive(true);

                        // A choppable crop that is ready shows an image prompt. Otherwise the text
                        // prompt's 'operation' variable is set to the localized Collect string.
                        if (planter.IsChoppableReadyForCollect)
                        {
                            planterTipTakeItemKeyGroup.SetActive(false);
                            imagePlanterTakeItem.SetActive(true);
                            textPlanterTakeItem.gameObject.SetActive(false);
                        }
                        else
                        {
                            planterTipTakeItemKeyGroup.SetActive(false);
                            imagePlanterTakeItem.SetActive(false);
                            textPlanterTakeItem.gameObject.SetActive(true);
                            textPlanterTakeItem.StringReference.TryGetValue("operation", out IVariable operation);
                            ((operation as StringVariable)!).Value = Global.code.Player.MyBuildController.Collect.GetLocalizedString();
                        }
                    }
                    else
                    {
                        // A planted seed with nothing to take yet hides all three prompts.
                        planterTipPlantSeed.SetActive(false);
                        planterTipTakeItem.SetActive(false);
                        planterSelectionGroup.SetActive(false);
                    }

                    break;
                }
            }
        }

        RefreshPlanterScrollViewContent();
    }


    private void RefreshPlanterSelectedItem()
    {
        if (_planterContentItems.Count <= 0)
        {
            return;
        }

        foreach (var item in _planterContentItems)
        {
            item.SetSelected(false);
        }

        // Resets an index left over from a longer list; for example, index 5 after the list
        // shrinks to 3 becomes 0.
        if (_planterSelectedItemIndex >= _planterContentItems.Count)
        {
            _planterSelectedItemIndex = 0;
        }

        _planterContentItems[_planterSelectedItemIndex].SetSelected(true);

        var contentWidth = planterContent.rect.width;
        var scrollViewWidth = planterScrollView.sizeDelta.x;
        // When all entries fit inside the view there is no scrolling and the content goes back to
        // the start.
        if (contentWidth < scrollViewWidth)
        {
            planterContent.localPosition = new Vector3(0, planterContent.localPosition.y, planterContent.localPosition.z);
            return;
        }

        var planterContentLocalPosition = planterContent.localPosition;
        var planterContentLocalPositionNewX = 0f;
        if (_planterContentItems.Count > 1)
        {
            // Spreads scroll positions evenly from 0 for the first entry to minus the content's
            // sizeDelta width for the last. For example, width 400 with 5 entries and index 2
            // gives -400*2/4 = -200.
            planterContentLocalPositionNewX = planterContent.sizeDelta.x * (-1f * _planterSelectedItemIndex) / (_planterContentItems.Count - 1);
        }

        planterContent.localPosition = new Vector3(
            planterContentLocalPositionNewX,
            planterContentLocalPosition.y,
            planterContentLocalPosition.z);
    }

    private void RefreshPlanterScrollViewContent()
    {
        _plantItemAmountDict.Clear();
        if (_plantableItems == null)
        {
            return;
        }

        foreach (var plantableItem in _plantableItems)
        {
            // Dictionary.Add throws if the same Item appears twice in the plantable list.
            _plantItemAmountDict.Add(plantableItem, Global.code.Player.GetItemAmountByID(plantableItem.ItemID));
        }

        // Old entries are destroyed and forgotten before new ones are created, so the selected
        // index refers to the rebuilt list.
        planterContent.DestroyAllChildren();
        _planterContentItems.Clear();

        foreach (var plantItemAmount in _plantItemAmountDict)
        {
            if (plantItemAmount.Value <= 0)
            {
                continue;
            }

            var horizontalScrollViewContentItem = Instantiate(pfInteractionIndicatorHorizontalScrollViewContentItem, planterContent);
            horizontalScrollViewContentItem.Init(plantItemAmount.Key, plantItemAmount.Key.icon, plantItemAmount.Value);

            _planterContentItems.Add(horizontalScrollViewContentItem);
        }

        // Reapplies the highlight and scroll to the new entries, resetting the index if the list
        // got shorter.
        RefreshPlanterSelectedItem();
    }
}
