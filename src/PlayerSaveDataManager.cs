/*
 * Restores the local player's state when the world scene loads. It takes saved data from the save
 * manager, or builds a default save from the serialized default configs, and then pushes each
 * section onto the player character, its storages and the combat UI. Control runs
 * OnWorldSceneLoaded → TryLoadAndApplyPlayerData → either LoadAndApplyPlayerData or
 * ApplyDefaultPlayerData → ApplyPlayerSaveData, which calls the per-section Apply methods.
 * StorageSaveData is the serializable shape of one item storage. A world position of Vector3.zero
 * is read as "no saved position".
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;

#region Structs

/// <summary>
/// Holds a storage's slot count and its items, where a null entry is an empty slot. The array
/// length does not follow maxItemsAmount: it is 50 from the parameterless constructor,
/// InitialItems.Length from the defaults constructor, and whatever the caller passes otherwise.
/// </summary>
[System.Serializable]
public sealed class StorageSaveData
{
    [SerializeField]
    private int maxItemsAmount;

    public int MaxItemsAmount
    {
        get => maxItemsAmount;
        set => maxItemsAmount = value;
    }

    public ItemSaveData[] ItemSaveDataArray
    {
        get => itemSaveDataArray;
        set => itemSaveDataArray = value;
    }

    [SerializeField]
    private ItemSaveData[] itemSaveDataArray = new ItemSaveData[50];

    /// <summary>
    /// Keeps the caller's array reference as is, so later writes to that array also change this
    /// save data.
    /// </summary>
    public StorageSaveData(int maxItemsAmount, ItemSaveData[] itemSaveDataArray)
    {
        MaxItemsAmount = maxItemsAmount;
        ItemSaveDataArray = itemSaveDataArray;
    }

    public StorageSaveData()
    {
        maxItemsAmount = 0;

        itemSaveDataArray = new ItemSaveData[50];
    }

    public void ClearItems()
    {
        itemSaveDataArray.Clear();
    }

    /// <summary>
    /// Builds the starting storage from a defaults asset. For example, SlotAmount 20 with
    /// InitialItems [A, missing, B] gives maxItemsAmount 20 and the array [ItemSaveData(A), null,
    /// ItemSaveData(B)].
    /// </summary>
    public StorageSaveData(PlayerDefaultStorage defaultStorage)
    {
        maxItemsAmount = defaultStorage.SlotAmount;

        itemSaveDataArray = new ItemSaveData[defaultStorage.InitialItems.Length];

        for (var i = 0; i < defaultStorage.InitialItems.Length; i++)
        {
            ItemSaveData itemSaveData = null;

            // Unity's object truth test is false for unassigned or destroyed references, so such
            // entries become null (empty) slots instead of throwing.
            if (defaultStorage.InitialItems[i])
            {
                itemSaveData = new ItemSaveData(defaultStorage.InitialItems[i]);
            }

            itemSaveDataArray[i] = itemSaveData;
        }
    }

    /// <summary>
    /// Writes one line per array entry. Interpolating a null entry prints nothing after the colon,
    /// so empty slots show as blank lines.
    /// </summary>
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"MaxItemsAmount: {maxItemsAmount}");
        sb.AppendLine($"ItemSaveData Count: {itemSaveDataArray.Length}");
        for (var i = 0; i < itemSaveDataArray.Length; i++)
        {
            sb.AppendLine($"ItemSaveDataList[{i}]: {itemSaveDataArray[i]}");
        }
        return sb.ToString();
    }
}

#endregion

public sealed class PlayerSaveDataManager : MonoBehaviour
{
    #region Serialized Properties

    [SerializeField]
    [Header("Player Default Config")]
    private PlayerDefaultStatus playerDefaultStatus;

    [SerializeField]
    private PlayerDefaultEquipments playerDefaultEquipments;

    [SerializeField]
    private PlayerDefaultStorage playerDefaultInventory;

    [SerializeField]
    private PlayerDefaultStorage playerDefaultQuickSlots;

    #endregion

    #region Fields

    /// <summary>
    /// Used both as the raycast filter and in the exact layer check in SnapToGround, so only
    /// colliders on layer 10 count as ground.
    /// </summary>
    private const int GROUND_LAYER_MASK = 1024; // 1 << 10

    #endregion

    #region External References
    /// <summary>
    /// Read through the singleton on each access rather than cached, so it always reflects the save
    /// manager's current data.
    /// </summary>
    public PlayerSaveData PlayerSaveData => Mainframe.code.SaveManager.PlayerSaveData;
    private NetworkRunner InstantiatedRunner => Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
    #endregion

    #region Default Helpers

    /// <summary>
    /// Zero position makes ApplyPlayerPosition leave the player at the spawn point. The empty lists
    /// clear any blueprints, unlocks and locations left over on the player.
    /// </summary>
    private PlayerSaveData GetDefaultPlayerSaveData()
    {
        return new PlayerSaveData
        {
            lastPresentWorldPosition = Vector3.zero,
            playerStatusData = new PlayerStatusData(playerDefaultStatus),
            playerEquipmentData = new PlayerEquipmentData(playerDefaultEquipments),

            inventoryStorageSaveData = new StorageSaveData(playerDefaultInventory),
            quickSlotStorageSaveData = new StorageSaveData(playerDefaultQuickSlots),
            unlockedItems = new List<int>(),
            learnedBlueprints = new List<int>(),
            discoveredLocations = new List<string>(),
        };
    }

    #endregion

    /// <summary>
    /// Entry point for the scene-load event. It only logs and delegates.
    /// </summary>
    public void OnWorldSceneLoaded()
    {
        BrideBexLogger.Log(this, "OnWorldSceneLoaded".ColorYellow());

        TryLoadAndApplyPlayerData();
    }

    /// <summary>
    /// Load last saved data, if not found, use default data
    /// </summary>
    private void TryLoadAndApplyPlayerData()
    {
        BrideBexLogger.Log(this, "TryLoadAndApplyPlayerData".ColorYellow());

        // Only single-player testing can skip loading. Every other path attempts a load.
        if (Mainframe.code.GlobalNetworkingHelper.IsSinglePlayerTesting)
        {
            if (!Mainframe.code.SaveManager.EnableAutoLoadPlayerWhenTesting)
            {
                BrideBexLogger.LogWarning(this, "Single Player Testing, Auto load is disabled, Saved Player data will not be loaded, Default Player data will be applied".ColorYellow());
                ApplyDefaultPlayerData();
                return;
            }
        }
        LoadAndApplyPlayerData();
    }

    /// <summary>
    /// useAutoSave is passed on to TryLoadPlayerData; the only call here uses the default false. A
    /// failed load falls back to defaults, so the player still gets a full state either way.
    /// </summary>
    private void LoadAndApplyPlayerData(bool useAutoSave = false)
    {
        if (Mainframe.code.SaveManager.TryLoadPlayerData(out var playerSaveData, useAutoSave))
        {
            BrideBexLogger.LogSuccess(this, "PlayerSaveData loaded successfully".ColorGreen());
            ApplyPlayerSaveData(playerSaveData);
            return;
        }
        else
        {
            Debug.LogWarning("Failed to load PlayerSaveData, Default Player data will be applied"
                                     .ColorYellow());
            ApplyDefaultPlayerData();
        }
    }

    private void ApplyDefaultPlayerData()
    {
        ApplyPlayerSaveData(GetDefaultPlayerSaveData());
    }

    /// <summary>
    /// A null playerSaveData throws on the first field access. The position is applied before
    /// everything else, and the lists are applied last.
    /// </summary>
    public void ApplyPlayerSaveData(PlayerSaveData playerSaveData)
    {
        // A non-zero position is written here, then ApplyPlayerPosition writes it again and snaps
        // it to the ground.
        if (playerSaveData.lastPresentWorldPosition != Vector3.zero)
        {
            FPSPlayer.code.transform.position = playerSaveData.lastPresentWorldPosition;
        }

        ApplyPlayerPosition(playerSaveData.lastPresentWorldPosition);
        ApplyPlayerStatus(playerSaveData.playerStatusData);
        ApplyPlayerEquipments(playerSaveData.playerEquipmentData);
        ApplyPlayerInventory(playerSaveData.inventoryStorageSaveData);
        ApplyPlayerQuickSlots(playerSaveData.quickSlotStorageSaveData);
        ApplyLearnedBlueprints(playerSaveData.learnedBlueprints);
        ApplyUnlockItems(playerSaveData.unlockedItems);
        ApplyDiscoveredLocations(playerSaveData.discoveredLocations);
    }

    public void ApplyPlayerPosition(Vector3 position)
    {
        // Casts from one unit above the player straight down, up to 1200 units, in the network
        // runner's physics scene. For example, at (5, 30, 5) with ground at y 12, the ray starts
        // at y 31, hits at y 12, and the player moves to (5, 12, 5). With no hit, the position
        // stays unchanged.
        void SnapToGround()
        {
            var scene = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.GetPhysicsScene();
            var origin = FPSPlayer.code.transform.position + Vector3.up;

            if (!scene.Raycast(origin, Vector3.down, out var hit, 1200f, GROUND_LAYER_MASK))
            {
                return;
            }

            // Moves the player only when the hit collider's layer bit equals the ground mask
            // exactly.
            if ((1 << hit.collider.gameObject.layer) == GROUND_LAYER_MASK)
            {
                FPSPlayer.code.transform.position = hit.point;
            }
        }

        // Zero means no saved position, so the player keeps the current transform and no snap
        // happens.
        if (position == Vector3.zero)
        {
            BrideBexLogger.LogWarning(this, "LastPresentWorldPosition is Vector3.zero, not applied".ColorYellow());
            return;
        }

        BrideBexLogger.Log(this, $"Applying LastPresentWorldPosition: {position}");
        FPSPlayer.code.transform.position = position;
        SnapToGround();
    }

    /// <summary>
    /// Copies each saved stat straight onto the character, with no clamping or validation in this
    /// method.
    /// </summary>
    public void ApplyPlayerStatus(PlayerStatusData data)
    {
        PlayerCharacter player = Global.code.Player;

        player.Health = data.health;
        player.TargetHealth = data.targetHealth;
        player.Hunger = data.hunger;
        player.Thirst = data.thirst;
        player.TargetBodyTemperature = data.targetBodyTemperature;
        player.BodyTemperature = data.bodyTemperature;
        player.Stamina = data.stamina;
        player.Energy = data.energy;
        player.Wet = data.wet;
    }

    public void ApplyPlayerEquipments(PlayerEquipmentData playerEquipmentData)
    {
        PlayerCharacter player = Global.code.Player;

        // Each slot gets a fresh item built from its saved entry. TryEquipItem's result is not
        // checked, so a slot that fails to equip is passed over silently.
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.helmet), PlayerEquipmentSlotType.Helmet);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.mask), PlayerEquipmentSlotType.Mask);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.clothes), PlayerEquipmentSlotType.Clothes);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.pants), PlayerEquipmentSlotType.Pants);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.shoes), PlayerEquipmentSlotType.Shoes);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.armor), PlayerEquipmentSlotType.Armor);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.backpack), PlayerEquipmentSlotType.Backpack);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.gloves), PlayerEquipmentSlotType.Gloves);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.rebreather), PlayerEquipmentSlotType.Rebreather);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.misc1), PlayerEquipmentSlotType.Misc1);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.misc2), PlayerEquipmentSlotType.Misc2);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.misc3), PlayerEquipmentSlotType.Misc3);
        player.TryEquipItem(Item.GetNewItem(playerEquipmentData.misc4), PlayerEquipmentSlotType.Misc4);
    }

    public void ApplyPlayerInventory(StorageSaveData inventoryStorageSaveData)
    {
        BrideBexLogger.Log(this, "ApplyPlayerInventory".ColorYellow());
        // The storage's own LoadData decides how the slot count and item entries are restored.
        Global.code.Player.playerStorage.LoadData(inventoryStorageSaveData);
    }

    public void ApplyPlayerQuickSlots(StorageSaveData quickSlotStorageSaveData)
    {
        BrideBexLogger.Log(this, "ApplyPlayerQuickSlots".ColorYellow());
        Global.code.Player.quickSlotStorage.LoadData(quickSlotStorageSaveData);
        if (Global.code)
        {
            // Redraws the combat UI's quick slots so they show the contents just loaded.
            Global.code.uiCombat.RefreshQuickSlot();
        }
    }

    public void ApplyLearnedBlueprints(IList<int> value)
    {
        BrideBexLogger.Log(this, $"ApplyLearnedBlueprints {value.Count}".ColorYellow());
        PlayerCharacter player = Global.code.Player;

        // Clears before adding, so the saved list replaces the player's current one instead of
        // merging with it. A null list throws earlier, at value.Count in the log call.
        player.LearnedBlueprints.Clear();
        player.LearnedBlueprints.AddRange(value);
    }

    public void ApplyDiscoveredLocations(IList<string> discoveredLocationsArray)
    {
        BrideBexLogger.Log(this, $"ApplyDiscoveredLocations {discoveredLocationsArray.Count}".ColorYellow());
        PlayerCharacter player = Global.code.Player;

        // Same replace-not-merge rule as the blueprints, applied to the location strings.
        player.DiscoveredLocations.Clear();
        player.DiscoveredLocations.AddRange(discoveredLocationsArray);
    }

    public void ApplyUnlockItems(IList<int> value)
    {
        BrideBexLogger.Log(this, $"ApplyUnlockItems: {value.Count}".ColorYellow());
        PlayerCharacter player = Global.code.Player;

        // Same replace-not-merge rule as the blueprints, applied to the unlocked item IDs.
        player.UnlockedItems.Clear();
        player.UnlockedItems.AddRange(value);
    }
}
