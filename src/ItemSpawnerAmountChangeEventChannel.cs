/*
 * Shared asset that relays spawner amount changes: RaiseEvent passes the spawner to every current
 * subscriber and does nothing when none are subscribed.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemSpawnerAmountChangeEventChannel", menuName = "ScriptableObject/EventChannel/ItemSpawnerAmountChangeEventChannel", order = 5)]
public sealed class ItemSpawnerAmountChangeEventChannel : ScriptableObject
{
    public event Action<ItemSpawner> OnItemSpawnerAmountChange;

    public void RaiseEvent(ItemSpawner itemSpawner)
    {
        OnItemSpawnerAmountChange?.Invoke(itemSpawner);
    }
}
