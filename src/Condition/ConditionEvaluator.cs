/*
 * Checks conditions by predicate name: item counts of the local player, and quest status from the
 * quest manager. Negate is applied after the check, so a negated unknown predicate passes.
 */
using System.Linq;
using QuestSystem;
using UnityEngine;

namespace Condition
{
    /// <summary>
    /// Answers conditions against the current game: items the local player holds and the status
    /// of quests. An unknown predicate fails and is logged.
    /// </summary>
    public sealed class ConditionEvaluator : SingletonScriptableObject
    {
        public bool Evaluate(Condition condition)
        {
            // A null or empty condition passes, negated or not.
            if (condition == null || condition.IsEmpty)
                return true;

            var result = Check(condition.Predicate, condition.Parameters ?? new string[0]);
            return condition.Negate ? !result : result;
        }

        private static bool Check(string predicate, string[] args)
        {
            switch (predicate)
            {
                // HasItem <itemID> [amount = 1]
                case "HasItem":
                    // "HasItem 12 3" needs at least 3 of item 12. With the amount missing or not a
                    // number, it needs 1. An item id that does not parse fails the check.
                    return Global.code && args.Length > 0 && int.TryParse(args[0], out var itemID) &&
                           Global.code.Player.GetItemAmountByID(itemID) >= (args.Length > 1 && int.TryParse(args[1], out var amount) ? amount : 1);
                // QuestInProgress <questID>, QuestCompleted <questID>
                case "QuestInProgress":
                    return args.Length > 0 && QuestHasStatus(args[0], QuestStatus.InProgress);
                case "QuestCompleted":
                    return args.Length > 0 && QuestHasStatus(args[0], QuestStatus.Completed);
                default:
                    Debug.LogWarning($"ConditionEvaluator: unknown predicate '{predicate}'");
                    return false;
            }
        }

        private static bool QuestHasStatus(string questID, QuestStatus status)
        {
            // Passes if any quest with this ID has the given status. It fails when no quest
            // manager exists.
            return Mainframe.code && Mainframe.code.QuestManager &&
                   Mainframe.code.QuestManager.AllQuests.Any(q => q && q.ID == questID && q.status == status);
        }
    }
}
