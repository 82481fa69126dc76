using System.Collections.Generic;

/// <summary>
/// A dictionary that can be a serialized field (InputManager's key icons).
/// </summary>
[System.Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
