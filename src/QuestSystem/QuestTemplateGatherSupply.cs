using Condition;
using UnityEngine;

namespace QuestSystem
{
    [CreateAssetMenu(fileName = "QuestTemplateGatherSupply", menuName = "ScriptableObject/QuestSystem/QuestTemplate/QuestTemplateGatherSupply")]
    public partial class QuestTemplateGatherSupply : QuestTemplate
    {
        /// <summary>
        /// The item pool this template draws its gather items from.
        /// </summary>
        [SerializeField] private RandomItemPool randomItemPool;
    }
}
