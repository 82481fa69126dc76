using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A serialized list of transforms shared by spawners, registries and resource lists.
/// </summary>
[System.Serializable]
public class CommonArray
{
    public List<Transform> items = new List<Transform>();

    public void AddItem(Transform item)
    {
        items.Add(item);
    }

    public void AddItemDifferentObject(Transform item)
    {
        items.AddIfNotContains(item);
    }

    public bool CheckItem(Transform item)
    {
        return items.Contains(item);
    }

    public void RemoveItem(Transform item)
    {
        items.Remove(item);
    }

    public void RemoveNullIndex()
    {
        items.RemoveNullIndex();
    }

    /// <summary>
    /// Destroys every listed object, then empties the list.
    /// </summary>
    public void DeleteItems()
    {
        items.DestroyAllGameObject();
        items.Clear();
    }

    public void ClearItems()
    {
        items.Clear();
    }
}
