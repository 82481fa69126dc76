/*
 * Generated delivery quest that stores a freely settable world position.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace QuestSystem
{
    public sealed class GenericQuestDelivery : GenericQuest
    {
        public override Vector3? Position { get; set; }
    }
}
