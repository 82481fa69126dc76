/*
 * Asset holding the entries a gather-supply quest draws from, exposed as a read-only list.
 */
using UnityEngine;

namespace QuestSystem
{
    [CreateAssetMenu(fileName = "RandomItemPool", menuName = "ScriptableObject/QuestSystem/RandomItem/new RandomItemPool")]
    public sealed class RandomItemPool : ScriptableObject
    {
        public System.Collections.Generic.IReadOnlyList<RandomItemEntry> RandomItemEntries => randomItemEntries;
        
        [SerializeField] 
        private RandomItemEntry[] randomItemEntries;

        /// <summary>
        /// Only warns, naming the entry's index, about a missing item, a minimum below 1 or a zero
        /// probability; nothing is changed. DrawSupplies later skips entries without an item. When
        /// no other entry is drawn, its fallback pick can still take a zero-probability entry.
        /// </summary>
        private void OnValidate()
        {
            if (randomItemEntries == null)
                return;

            for (var index = 0; index < randomItemEntries.Length; index++)
            {
                var entry = randomItemEntries[index];

                if (!entry.Item)
                {
                    Debug.LogWarning($"{name}'s entry array has null Item on Index of {index}.");
                }

                if (entry.MinAmount < 1)
                {
                    Debug.LogWarning($"{name}'s entry array has MinAmount less than 1 on Index of {index}.");
                }

                if (entry.Probability == 0)
                {
                    Debug.LogWarning($"{name}'s entry array has Probability of 0 on Index of {index}.");
                }
            }
        }
    }
}
