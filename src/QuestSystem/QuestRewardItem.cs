using UnityEngine;

namespace QuestSystem
{
    /// <summary>
    /// Reward that puts an amount of an item in the player's storage.
    /// </summary>
    [CreateAssetMenu(fileName = "QuestReward Item", menuName = "ScriptableObject/QuestReward/Item", order = 0)]
    public sealed class QuestRewardItem : QuestReward
    {
        [SerializeField] private Item item;
        [SerializeField] private int amount = 1;

        public override void GiveReward()
        {
            var newItem = Utility.Instantiate(item);
            newItem.Amount = amount;
            Global.code.Player.playerStorage.AddItem(newItem, true);
        }
    }
}
