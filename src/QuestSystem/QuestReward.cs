/*
 * Base asset for one reward; QuestManager.CompleteQuest calls GiveReward on each reward of a
 * completed quest.
 */
using Condition;
using UnityEngine;

namespace QuestSystem
{
    public abstract class QuestReward : ScriptableObject
    {
        #region Fields & Properties

        public Condition.Condition condition;

        #endregion

        #region Main Methods

        public abstract void GiveReward();

        #endregion
    }
}
