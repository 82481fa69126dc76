/*
 * Keeps a list of treasure locations, each an id and a position, in a singleton ScriptableObject.
 * OnEnable empties the list, so entries come only from AddTreasureLocationInfo calls after the
 * asset loads, and readers get a read-only view.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreasureManager : SingletonScriptableObject
{
    [SerializeField]
    private List<TreasureLocationInfo> treasureLocationInfos = new();

    public IReadOnlyList<TreasureLocationInfo> TreasureLocationInfos => treasureLocationInfos;

    void OnEnable()
    {
        treasureLocationInfos.Clear();
    }

    public void AddTreasureLocationInfo(TreasureLocationInfo treasureLocationInfo)
    {
        // Adds with no null or duplicate check, so the same id added twice appears twice.
        treasureLocationInfos.Add(treasureLocationInfo);
    }
}

[System.Serializable]
public partial class TreasureLocationInfo
{
    [SerializeField]
    private string id;

    public string Id => id;

    [SerializeField]
    private Vector3 position;
    public Vector3 Position => position;
}
