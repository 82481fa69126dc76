using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Everything saved for one character in one world. Every field is filled by the initializers, so
/// a new instance can be written to before anything is loaded.
/// </summary>
[System.Serializable]
public sealed class PlayerSaveData
{
    public Vector3 lastPresentWorldPosition;
    public PlayerStatusData playerStatusData = new PlayerStatusData();
    public PlayerEquipmentData playerEquipmentData = new PlayerEquipmentData();
    public StorageSaveData inventoryStorageSaveData = new StorageSaveData();
    public StorageSaveData quickSlotStorageSaveData = new StorageSaveData();
    public List<int> unlockedItems = new List<int>();
    public List<int> learnedBlueprints = new List<int>();
    public List<string> discoveredLocations = new List<string>();

    public override string ToString()
    {
        return $"Position: {lastPresentWorldPosition}, Status: [{playerStatusData}], Equipment: [{playerEquipmentData}], " +
            $"UnlockedItems: {unlockedItems.Count}, LearnedBlueprints: {learnedBlueprints.Count}, DiscoveredLocations: {discoveredLocations.Count}";
    }
}
