/*
 * Quest asset with no world position. When it is taken, it replaces its objectives with clones
 * that are marked in progress, owned by it and wired to a shared completion handler. The quest
 * itself decides when it is done: every objective completion triggers a recheck of the whole list,
 * and the quest manager is called only once nothing remains unfinished.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Events;

namespace QuestSystem
{
    [CreateAssetMenu(fileName = "CompleteAllObjectiveQuest", menuName = "ScriptableObject/QuestSystem/Quest/CompleteAllObjectiveQuest",
        order = 0)]
    public sealed class CompleteAllObjectiveQuest : Quest
    {
        public override Vector3? Position
        {
            get => null;
            set { }
        }

        public override void OnTakeQuest()
        {
            InitializeQuestObjectives();
        }

        private void InitializeQuestObjectives()
        {
            var newQuestObjectives = new List<QuestObjective>();

            foreach (var questObjective in questObjectives)
            {
                var questObjectiveClone = questObjective.Clone();
                questObjectiveClone.Status = QuestObjectiveStatus.InProgress;
                questObjectiveClone.Quest = this;
                questObjectiveClone.onQuestObjectiveCompletedActions.AddListener(OnQuestObjectiveCompleted);
                newQuestObjectives.Add(questObjectiveClone);
            }

            questObjectives = newQuestObjectives;
        }

        private void OnQuestObjectiveCompleted()
        {
            // Assumes the finishing objective already reports Completed when its event fires. For
            // example, with three objectives of which two are Completed, the third finishing
            // leaves Any with no match, so the quest completes.
            if (questObjectives.Any(questObjective => questObjective.Status != QuestObjectiveStatus.Completed))
                return;

            Mainframe.code.QuestManager.CompleteQuest(this);
        }
    }
}
