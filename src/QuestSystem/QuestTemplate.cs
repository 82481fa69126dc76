/*
 * Abstract factory asset that builds a new Quest and can include a giver's name; its ID is the
 * asset's name.
 */
using Condition;
using UnityEngine;
using UnityEngine.UI;

namespace QuestSystem
{
    public abstract class QuestTemplate : ScriptableObject
    {
        public abstract Quest GenerateQuest(string questGiverName = null);
        public string QuestTemplateID => name;
    }
}
