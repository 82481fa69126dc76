/*
 * A serializable pair of an item and how many of it a gather-supply quest asks for;
 * QuestTemplateGatherSupply.DrawSupplies builds these.
 */
using System;
using Condition;

namespace QuestSystem
{
    [Serializable]
    public class QuestGatherSupplyEntry
    {
        public Item item;
        public int amount;

        public QuestGatherSupplyEntry(Item item, int amount)
        {
            this.item = item;
            this.amount = amount;
        }
    }
}
