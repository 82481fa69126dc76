using TMPro;
using UnityEngine;

namespace QuestSystem
{
    /// <summary>
    /// Prefab a quest names for showing its content: the quest's title and description.
    /// </summary>
    public class QuestContentDisplay : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI tmpTitle;
        [SerializeField] private TextMeshProUGUI tmpDescription;

        public void Init(Quest quest)
        {
            tmpTitle.text = quest.DisplayName;
            tmpDescription.text = quest.Description;
        }
    }
}
