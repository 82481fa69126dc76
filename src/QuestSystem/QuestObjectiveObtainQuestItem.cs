/*
 * Objective that completes when its quest-item channel reports a QuestItem whose QuestItemID
 * matches targetQuestItemItem. Display text comes either from the specific strings, used as they
 * are, or from the generic strings, which get the quest item's name as argument 0 before each
 * read. OnEnableQuestObjective subscribes to the channel and adds a completion listener that
 * unsubscribes again.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Events;
using System.ComponentModel;

namespace QuestSystem
{
    [CreateAssetMenu(fileName = "QuestObjective ObtainQuestItem", menuName = "ScriptableObject/QuestObjective/ObtainQuestItem",
        order = 0)]
    public sealed class QuestObjectiveObtainQuestItem : QuestObjective
    {
        [SerializeField] [Header("Event Channel")] private ObtainQuestItemEventChannel obtainQuestItemEventChannel;
        [Header("Localization")] [SerializeField] [Tooltip("If true, use specific localization instead of generic localization")]
        private bool useSpecificLocalization = true;
        [SerializeField] private LocalizedString genericLocalizedDisplayName;
        [SerializeField] private LocalizedString genericLocalizedDescription;
        [SerializeField] private LocalizedString localizedDisplayName;
        [SerializeField] private LocalizedString localizedDescription;
        [SerializeField] private QuestItem targetQuestItemItem;

        public override string DisplayName
        {
            get
            {
                if (useSpecificLocalization)
                {
                    // The specific string is read as it is, with no arguments set.
                    return localizedDisplayName.IsEmpty ? string.Empty : localizedDisplayName.GetLocalizedString();
                }

                // An empty generic string returns early, before targetQuestItemItem is read.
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
        /// Sets the quest item name as argument 0 of the generic strings, creating the argument list
        /// each time.
        /// </summary>
        private void RefreshGenericLocalizedDisplay()
        {
            genericLocalizedDisplayName.Arguments = new object[] { targetQuestItemItem.DisplayName };
            genericLocalizedDisplayName.RefreshString();
            genericLocalizedDescription.Arguments = new object[] { targetQuestItemItem.DisplayName };
            genericLocalizedDescription.RefreshString();
        }

        public override Vector3? Position
        {
            get => null;
            set { }
        }

        public override void OnEnableQuestObjective()
        {
            // Removing first means repeated enabling still leaves exactly one handler on the
            // channel.
            obtainQuestItemEventChannel.OnObtainQuestItem -= OnObtainQuestItem;
            obtainQuestItemEventChannel.OnObtainQuestItem += OnObtainQuestItem;
            
            // After completion, obtaining more quest items no longer reaches this objective.
            onQuestObjectiveCompletedActions.AddListener(() => 
            {
                obtainQuestItemEventChannel.OnObtainQuestItem -= OnObtainQuestItem;
            });
        }

        private void OnObtainQuestItem(QuestItem questItem)
        {
            // Matches on QuestItemID, so any instance of the target quest item completes the
            // objective.
            if (questItem.QuestItemID != targetQuestItemItem.QuestItemID)
            {
                return;
            }

            Status = QuestObjectiveStatus.Completed;
        }
    }
}
