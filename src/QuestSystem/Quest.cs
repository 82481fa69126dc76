/*
 * Base asset for all quests. It holds status, ID, localized texts, objectives, rewards, a
 * completion event and a display prefab. Subclasses decide the world position and what happens
 * when the quest is taken or completed, through overridable hooks that do nothing by default.
 * Identity is the ID string alone: two assets with the same ID compare equal, and their hash codes
 * match whatever their status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace QuestSystem
{
    public abstract class Quest : ScriptableObject, IEquatable<Quest>
    {
        [Header("Attributes")] 
        public QuestStatus status;

        [SerializeField] protected string id;
        [SerializeField] private Color questLabelColor = Color.white;
        [SerializeField] protected LocalizedString questName;
        [SerializeField] protected LocalizedString description;
        [Header("Objectives")] public List<QuestObjective> questObjectives;
        public QuestObjective currentTrackingObjective;
        [SerializeField] [Header("Rewards")] protected List<QuestReward> rewards;
        [Header("Actions")] public UnityEvent onQuestCompletedActions;
        [Header("Display")] [SerializeField] private QuestContentDisplay pfQuestContentDisplay;


        /// <summary>
        /// The quest giver reads this property to decide whether it may generate a new quest.
        /// </summary>
        public bool IsEnded => status is QuestStatus.Completed or QuestStatus.Failed;
        public string ID => id;
        /// <summary>
        /// An unset localized string yields an empty string without a table lookup.
        /// </summary>
        public string DisplayName => !questName.IsEmpty ? questName.GetLocalizedString() : string.Empty;
        public string Description => !description.IsEmpty ? description.GetLocalizedString() : string.Empty;
        public IReadOnlyList<QuestReward> Rewards => rewards;
        public QuestContentDisplay QuestContentDisplay => pfQuestContentDisplay;
        public Color QuestLabelColor => questLabelColor;

        public abstract Vector3? Position { get; set; }

        public virtual void OnTakeQuest()
        {
        }

        public virtual void OnCompleteQuest()
        {
        }

        public bool Equals(Quest other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Two quests whose ID fields are both null also compare equal here.
            return id == other.id;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Also requires the exact same runtime type. For example, a NormalQuest and a
            // GenericQuestDelivery sharing an ID are unequal here but equal through Equals(Quest).
            return obj.GetType() == GetType() && Equals((Quest)obj);
        }

        /// <summary>
        /// Hashes the ID alone, as Equals compares it, so equal quests hash alike whatever their
        /// status.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();

            hashCode.Add(id);

            return hashCode.ToHashCode();
        }
    }
}
