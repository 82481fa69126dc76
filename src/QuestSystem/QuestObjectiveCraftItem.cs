/*
 * Objective that completes when its craft event channel reports an item whose ItemID matches the
 * target item. OnEnableQuestObjective sets up one-element argument lists holding the item name and
 * subscribes to the channel. Completion and OnDestroy unsubscribe again. The display strings
 * refresh argument 0 on every read.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace QuestSystem
{
    [CreateAssetMenu(fileName = "QuestObjective CraftItem", menuName = "ScriptableObject/QuestObjective/CraftItem",
        order = 0)]
    public sealed class QuestObjectiveCraftItem : QuestObjective
    {
        [SerializeField] private LocalizedString localizedDisplayName;
        [SerializeField] private LocalizedString localizedDescription;
        [SerializeField] private CraftItemEventChannel craftItemEventChannel;
        [SerializeField] private Item targetItem;

        public override string DisplayName
        {
            get
            {
                if (localizedDisplayName.IsEmpty)
                {
                    return string.Empty;
                }

                RefreshLocalizedDisplay();
                return localizedDisplayName.GetLocalizedString();
            }
        }

        public override string Description
        {
            get
            {
                if (localizedDescription.IsEmpty)
                {
                    return string.Empty;
                }

                RefreshLocalizedDisplay();
                return localizedDescription.GetLocalizedString();
            }
        }

        private void RefreshLocalizedDisplay()
        {
            // Relies on the argument arrays having at least one slot. OnEnableQuestObjective
            // creates them only when a target item is assigned.
            localizedDisplayName.Arguments[0] = targetItem.DisplayName;
            localizedDisplayName.RefreshString();
            localizedDescription.Arguments[0] = targetItem.DisplayName;
            localizedDescription.RefreshString();
        }

        private void OnValidate()
        {
        }

        

        private void OnDestroy()
        {
            craftItemEventChannel.OnCraftItem -= OnCraftItem;
        }

        public override Vector3? Position
        {
            get => null;
            set { }
        }

        private void OnCraftItem(Item item)
        {
            if (!item)
            {
                return;
            }

            // Matches by ItemID, so any crafted instance of the target item type counts.
            if (item.ItemID != targetItem.ItemID)
            {
                return;
            }

            Status = QuestObjectiveStatus.Completed;
        }

        public override void OnEnableQuestObjective()
        {
            if (targetItem)
            {
                // Each call replaces the arrays, so both strings start with exactly one argument,
                // the item name.
                localizedDisplayName.Arguments = new object[]
                {
                    targetItem.DisplayName
                };
                localizedDescription.Arguments = new object[]
                {
                    targetItem.DisplayName
                };
            }

            // Removing before adding keeps at most one subscription to the channel when enabled
            // repeatedly.
            craftItemEventChannel.OnCraftItem -= OnCraftItem;
            craftItemEventChannel.OnCraftItem += OnCraftItem;
            
            // After completion, further crafts no longer reach this objective.
            onQuestObjectiveCompletedActions.AddListener(() => 
            {
                craftItemEventChannel.OnCraftItem -= OnCraftItem;
            });
        }
    }
}
