using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Events;

namespace QuestSystem
{
    [CreateAssetMenu(fileName = "BuildOrCraftQuest", menuName = "ScriptableObject/QuestSystem/Quest/BuildOrCraftQuest",
        order = 0)]
    public sealed class BuildOrCraftQuest : Quest
    {
        public override Vector3? Position
        {
            // The quest has no map location, so the getter always yields null and assignments are
            // dropped.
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
                // The lambda captures this particular clone, so the manager is told which
                // objective finished.
                questObjectiveClone.onQuestObjectiveCompletedActions.AddListener(() =>
                    Mainframe.code.QuestManager.CompleteQuestIfAllQuestObjectivesAreCompleted(questObjectiveClone));
                newQuestObjectives.Add(questObjectiveClone);
            }

            // Only the clones carry the status, owner and listener, so the list must be swapped
            // for them before anything reads it.
            questObjectives = newQuestObjectives;
        }
    }
}
