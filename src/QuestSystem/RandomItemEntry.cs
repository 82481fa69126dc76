/*
 * A serializable pool entry read through properties: an item, an amount range that defaults to 1
 * to 2, and a draw chance held to 0 to 1 in the inspector. QuestTemplateGatherSupply treats both
 * amount bounds as inclusive.
 */
using System;
using Condition;
using UnityEngine;

namespace QuestSystem
{
    [Serializable]
    public sealed class RandomItemEntry
    {
        public Item Item => item;
        
        [SerializeField] 
        private Item item;
        
        public int MinAmount => minAmount;
        
        [SerializeField] 
        private int minAmount = 1;

        public int MaxAmount => maxAmount;
        
        [SerializeField] 
        private int maxAmount = 2;
        
        public float Probability => probability;
        
        [Range(0, 1.0f), SerializeField] 
        private float probability = 1.0f;
    }
}
