using UnityEngine;

/// <summary>
/// Marks an item as a treasure map. It has no behaviour of its own.
/// </summary>
public class TreasureMapItem : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }
}
