/*
 * Hands one quest asset, assigned in the inspector, to the assigned quest manager each time
 * GiveQuest runs, then logs its name.
 */
using UnityEngine;

namespace QuestSystem
{
    public class QuestGiverSingleFixed : MonoBehaviour
    {
        [SerializeField] private Quest quest;
        [SerializeField] private QuestManager questManager;

        private void OnValidate()
        {
           
        }

        public void GiveQuest()
        {
            questManager.AddNewQuestAndPropagate(quest);
            Debug.Log($"Gave Quest {quest.DisplayName}");
        }
    }
}
