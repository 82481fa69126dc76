/*
 * Checks that a collection of random item entries can yield an item. An empty collection, or one
 * where no probability is above zero, logs an error and returns false. For example, probabilities
 * {0, 0.3} pass and {0, 0} fail.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuestSystem
{
    public static class QuestSystemHelper
    {
        public static bool IsPossibleToGenerateItem(IReadOnlyCollection<RandomItemEntry> possibleItems)
        {
            if (possibleItems.Count == 0)
            {
                Debug.LogError("QuestTemplateGatherSupply: No possibleItems found");
                return false;
            }

            if (possibleItems.Any(possibleItem => possibleItem.Probability > 0))
            {
                return true;
            }

            Debug.LogError("QuestTemplateGatherSupply: No possibleItems with probability > 0 found");
            return false;
        }
    }
}
