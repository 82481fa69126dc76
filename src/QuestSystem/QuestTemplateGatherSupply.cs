using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// A delivery quest for the supplies drawn from the pool; its name lists them, e.g.
        /// "QuestTemplateGatherSupply Trader: 2 x Wood, 1 x Rope".
        /// </summary>
        public override Quest GenerateQuest(string questGiverName = null)
        {
            var supplies = DrawSupplies();
            var quest = CreateInstance<GenericQuestDelivery>();
            quest.name = $"{QuestTemplateID} {questGiverName}: " +
                         string.Join(", ", supplies.Select(s => $"{s.amount} x {s.item.DisplayName}"));
            quest.AssignID($"{QuestTemplateID}-{System.Guid.NewGuid():N}");
            quest.status = QuestStatus.NotGiven;
            quest.questObjectives = new List<QuestObjective>();
            return quest;
        }

        /// <summary>
        /// Each entry is drawn with its probability and an amount between its min and max. When
        /// no entry is drawn, one entry is taken at random so the quest never asks for nothing.
        /// </summary>
        private List<QuestGatherSupplyEntry> DrawSupplies()
        {
            var supplies = new List<QuestGatherSupplyEntry>();
            if (!randomItemPool || randomItemPool.RandomItemEntries == null)
                return supplies;

            var entries = randomItemPool.RandomItemEntries.Where(e => e.Item).ToList();
            foreach (var entry in entries)
            {
                if (Random.value <= entry.Probability)
                    supplies.Add(new QuestGatherSupplyEntry(entry.Item, Random.Range(entry.MinAmount, entry.MaxAmount + 1)));
            }

            if (supplies.Count == 0 && entries.Count > 0)
            {
                var entry = entries[Random.Range(0, entries.Count)];
                supplies.Add(new QuestGatherSupplyEntry(entry.Item, Random.Range(entry.MinAmount, entry.MaxAmount + 1)));
            }

            return supplies;
        }
    }
}
