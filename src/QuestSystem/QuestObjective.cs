/*
 * Base asset for one quest objective. It holds a status whose setter reacts to each value, an ID,
 * the owning Quest, and text and position supplied by subclasses. Status changes notify code
 * through OnQuestStatusChanged and designer hooks through onQuestObjectiveCompletedActions.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace QuestSystem
{
    public abstract class QuestObjective : ScriptableObject
    {
        [SerializeField] protected QuestObjectiveStatus status;

        /// <summary>
        /// The field is written and OnQuestStatusChanged is raised before the per-status step, so
        /// listeners already read the new value. InProgress then runs OnEnableQuestObjective, and
        /// Completed invokes the UnityEvent. An undefined value throws only after the field has
        /// changed and the event has fired.
        /// </summary>
        public QuestObjectiveStatus Status
        {
            get => status;
            set
            {
                status = value;
                InvokeOnQuestStatusChanged();
                
                switch (value)
                {
                    case QuestObjectiveStatus.NotGiven:
                        break;
                    case QuestObjectiveStatus.InProgress:
                        OnEnableQuestObjective();
                        break;
                    case QuestObjectiveStatus.Completed:
                        onQuestObjectiveCompletedActions?.Invoke();
                        break;
                    case QuestObjectiveStatus.Failed:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        [SerializeField] protected string id;
        public string ID => id;

        #region Properties

        public abstract string DisplayName { get; }
        public abstract string Description { get; }
        public Quest Quest { get; set; }
        public abstract Vector3? Position { get; set; }

        #endregion

        #region Events
        public UnityEvent onQuestObjectiveCompletedActions;
        public virtual void OnEnableQuestObjective()
        {
        }
        public event Action OnQuestStatusChanged;
        protected void InvokeOnQuestStatusChanged()
        {
            OnQuestStatusChanged?.Invoke();
        }

        #endregion
    }
}
