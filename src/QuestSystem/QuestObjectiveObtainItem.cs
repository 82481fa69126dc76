/*
 * Objective that completes when its obtain event channel reports an item whose ItemID matches the
 * target. Its texts come from one of two pairs: the specific strings are used as they are, while
 * the generic strings get the target item's name as argument 0 before each read. Subscribing
 * happens in OnEnableQuestObjective, and a completion listener unsubscribes again.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Events;
using System.ComponentModel;

namespace QuestSystem
{
    [CreateAssetMenu(fileName = "QuestObjective ObtainItem", menuName = "ScriptableObject/QuestObjective/ObtainItem",
        order = 0)]
    public sealed class QuestObjectiveObtainItem : QuestObjective
    {
        [SerializeField] [Header("Event Channel")] private ObtainItemEventChannel obtainItemEventChannel;
        /// <summary>
        /// Defaults to true, so the generic pair is ignored unless this is cleared in the
        /// inspector.
        /// </summary>
        [SerializeField] [Tooltip("If true, use specific localization instead of generic localization")]
        private bool useSpecificLocalization = true;
        [SerializeField] [Header("Localization")] private LocalizedString genericLocalizedDisplayName;
        [SerializeField] private LocalizedString genericLocalizedDescription;
        [SerializeField] private LocalizedString localizedDisplayName;
        [SerializeField] private LocalizedString localizedDescription;
        [SerializeField] private Item targetItem;

        public override string DisplayName
        {
            get
            {
                // Specific strings are returned without setting any arguments.
                if (useSpecificLocalization)
                {
                    return localizedDisplayName.IsEmpty ? string.Empty : localizedDisplayName.GetLocalizedString();
                }

                // An empty generic string returns early, before the item name is filled in.
                if (genericLocalizedDisplayName.IsEmpty)
                {
                    return string.Empty;
                }

                RefreshGenericLocalizedDisplay();
                return genericLocalizedDisplayName.GetLocalizedString();
            }
        }

        public override string Description
        {
            get
            {
                if (useSpecificLocalization)
                {
                    return localizedDescription.IsEmpty ? string.Empty : localizedDescription.GetLocalizedString();
                }

                if (genericLocalizedDescription.IsEmpty)
                {
                    return string.Empty;
                }

                RefreshGenericLocalizedDisplay();
                return genericLocalizedDescription.GetLocalizedString();
            }
        }

        /// <summary>
        /// Sets the item name as argument 0 of the generic strings, creating the argument list each
        /// time.
        /// </summary>
        private void RefreshGenericLocalizedDisplay()
        {
            genericLocalizedDisplayName.Arguments = new object[] { targetItem.DisplayName };
            genericLocalizedDisplayName.RefreshString();
            genericLocalizedDescription.Arguments = new object[] { targetItem.DisplayName };
            genericLocalizedDescription.RefreshString();
        }

        public override Vector3? Position
        {
            get => null;
            set { }
        }

        public override void OnEnableQuestObjective()
        {
            // Removing before adding keeps a single subscription when the objective is enabled
            // more than once.
            obtainItemEventChannel.OnObtainItem -= OnObtainItem;
            obtainItemEventChannel.OnObtainItem += OnObtainItem;
            
            // Unsubscribes on completion so later pickups do not set the status again.
            onQuestObjectiveCompletedActions.AddListener(() => 
            {
                obtainItemEventChannel.OnObtainItem -= OnObtainItem;
            });
        }

        private void OnObtainItem(Item item)
        {
            // Compares IDs, so any instance of the target item type satisfies the objective.
            if (item.ItemID != targetItem.ItemID)
            {
                return;
            }

            Status = QuestObjectiveStatus.Completed;
        }
    }
}
