/*
 * Passes an Item given to Raise to every OnCraftItem subscriber of this shared asset; without
 * subscribers, Raise does nothing.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "CraftItemEventChannel", menuName = "ScriptableObject/EventChannel/CraftItemEventChannel", order = 2)]
public sealed class CraftItemEventChannel : ScriptableObject, IEventChannel<Item>
{
    public event Action<Item> OnCraftItem;

    public void Raise(Item item)
    {
        OnCraftItem?.Invoke(item);
    }
}
