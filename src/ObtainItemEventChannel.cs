/*
 * Tells this asset's subscribers about an obtained Item first, then fires the item's own
 * OnObtainItem callback if one is set.
 */
using System;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "ObtainItemEventChannel", menuName = "ScriptableObject/EventChannel/ObtainItemEventChannel", order = 3)]
public sealed class ObtainItemEventChannel : ScriptableObject, IEventChannel<Item>
{
    public event Action<Item> OnObtainItem;

    public void Raise(Item item)
    {
        OnObtainItem?.Invoke(item);
        item.OnObtainItem?.Invoke();
    }
}
