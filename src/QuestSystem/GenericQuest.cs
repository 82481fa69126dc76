using UnityEngine;
using UnityEngine.Localization;

namespace QuestSystem
{
    /// <summary>
    /// Base class for quests built at runtime from templates rather than authored as assets.
    /// </summary>
    public abstract class GenericQuest : Quest
    {
    }
}
