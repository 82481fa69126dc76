/*
 * Editor-created asset giving a player's default storage: its slot count and the Items it starts
 * with.
 */
using UnityEngine;

[CreateAssetMenu(
    fileName = nameof(PlayerDefaultStorage),
    menuName = "ScriptableObject/PlayerDefault/Storage"
)]
public sealed class PlayerDefaultStorage : ScriptableObject
{
    [SerializeField] private int slotAmount; public int SlotAmount => slotAmount;
    [SerializeField] private Item[] initialItems; public Item[] InitialItems => initialItems;
}
