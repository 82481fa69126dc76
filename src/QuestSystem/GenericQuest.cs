using UnityEngine;
using UnityEngine.Localization;

namespace QuestSystem
{
    /// <summary>
    /// Base class for quests built at runtime from templates rather than authored as assets.
    /// </summary>
    public abstract class GenericQuest : Quest
    {
        // The manager tells quests apart by ID, so each generated quest gets its own.
        public void AssignID(string questID) => id = questID;
    }
}
