/*
 * A networked chest. The state authority holds the item slots in a networked array, and each
 * client's local Storage mirrors that array. A client asks to open the chest by RPC, and the
 * server grants it to one player at a time; it refuses other players while the current holder is
 * still listed among the player dummies. On close, the client compares its local Storage with the
 * networked array and sends only the changed slots, which the server writes back and then resyncs.
 * Saving and loading go through ChestStorageData, and loaded items are pushed into the networked
 * array.
 */
using Fusion;
using Photon.Voice.DataStructures;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Scripting;

[RequireComponent(typeof(Storage))]
public sealed class ChestStorage : NetworkBehaviour, IInteractable
{
    /// <summary>
    /// Sets capacity, copies this component's allow flags onto Storage, and sizes the change buffer
    /// so a close can record one entry for every slot.
    /// </summary>
    public void Init(int capacity)
    {
        Storage.Init(capacity);
        Storage.isTakeItemAllowed = this.isTakeItemAllowed;
        Storage.isPutItemAllowed = this.isPutItemAllowed;
        Array.Resize(ref _cachedStorageChangeInfos, capacity);
    }

    /// <summary>
    /// Unlike Init, this leaves the allow flags on Storage untouched and resizes the buffer only
    /// when its length differs.
    /// </summary>
    public void CheckCapacity(int capacity)
    {
        Storage.Init(capacity);

        if (_cachedStorageChangeInfos.Length != capacity)
        {
            Array.Resize(ref _cachedStorageChangeInfos, capacity);
        }
    }


    /// <summary>
    /// Releases the open lock when the player holding it leaves, so the chest does not stay blocked
    /// for everyone else.
    /// </summary>
    void OnPlayerLeft(NetworkRunner runner, PlayerRef playerRef)
    {
        if (CurrentOperatingPlayer.HasValue)
        {
            if (CurrentOperatingPlayer.Value == playerRef)
            {
                CurrentOperatingPlayer = null;
            }
        }
    }

    void Awake()
    {
        _storage = GetComponent<Storage>();
        Storage.Init(storageCapacity);
        Array.Resize(ref _cachedStorageChangeInfos, storageCapacity);
        CurrentOperatingPlayer = null;
        interaction = GetComponentInChildren<Interaction>();

        // Removing the handler before adding it keeps a repeated Awake from subscribing twice.
        Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft -= OnPlayerLeft;
        Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft += OnPlayerLeft;
    }

    void OnDestroy()
    {
        Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft -= OnPlayerLeft;
    }

    public bool IsTakeItemAllowed => isTakeItemAllowed;
    
    public bool IsPutItemAllowed => isPutItemAllowed;

    [SerializeField]
    bool isTakeItemAllowed = true;
    [SerializeField]
    bool isPutItemAllowed = true;

    #region Fields

    [Header("Storage")][SerializeField] private int storageCapacity;
    private Storage _storage;
    public Storage Storage { get => _storage; }

    /// <summary>
    /// The networked array holds 30 slots; ApplyStorageChange skips any index past its length.
    /// </summary>
    [Networked, Capacity(30)]
    public NetworkArray<ItemSaveDataNetworkStruct> ItemsNetworkStructArray { get; set; }

    [HideInInspector]
    public Interaction interaction;
    #endregion

    #region Chest Setup
    [Header("Sound")]
    [SerializeField] AudioClip sndOpen;
    [SerializeField] AudioClip sndClose;
    #endregion

    #region Events
    public event Action AllOnBeforeChestOpen;
    public event Action ServerOnChestOpened;
    public event Action OnChestClosed;
    #endregion

    /// <summary>
    /// Blocks repeated Interact calls. It is cleared by the open or refusal RPC, by CloseChest, or
    /// by the 10 second timer below.
    /// </summary>
    private bool OpeningRequestPending { get; set; }

    public void Interact()
    {
        if (OpeningRequestPending)
            return;
        
        if (Mainframe.code.GlobalNetworkingHelper.LocalPlayerRef.HasValue)
        {
            OpeningRequestPending = true;
            RPC_RequestOpenChest(Mainframe.code.GlobalNetworkingHelper.LocalPlayerRef.Value);
            // If neither reply arrives, this timer frees the client to try again.
            Invoke(nameof(SetOpeningRequestPendingFalse), 10f);
        }
    }

    void SetOpeningRequestPendingFalse()
    {
        OpeningRequestPending = false;
    }

    public void CloseChest()
    {
        OpeningRequestPending = false;
        
        PlayAudioAtPos.PlayClipAt(sndClose, transform.position, 1f, 1f, 5f, 15f, 2f);
        NotifyServerChestClosed();
    }
    /// <summary>
    /// The rename panel opens only on chests that also carry a BuildingPiece.
    /// </summary>
    public void RenameChest()
    {
        if (TryGetComponent<BuildingPiece>(out var buildingPiece))
        {
            Global.code.uiCombat.OpenRenamePenal(this);
        }
    }

    #region RPC Functions

    /// <summary>
    /// Server-side lock naming the player who has the chest open; null means the chest is free.
    /// </summary>
    private PlayerRef? CurrentOperatingPlayer { get; set; }
    
    [Rpc(RpcSources.All | RpcSources.InputAuthority, RpcTargets.StateAuthority, InvokeLocal = true, InvokeResim = true)]
    public void RPC_RequestOpenChest(PlayerRef playerRef)
    {
        if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
            return;

        // A lock held by a player missing from the dummy list counts as stale, so the requester
        // takes it over instead of being refused.
        if (CurrentOperatingPlayer.HasValue)
        {
            List<Transform> allPlayers = WorldScene.code.allPlayerDummies.items.ToList();
            bool isCurrentOperatingPlayerStillOnline = false;
            foreach (var playerTransform in allPlayers)
            {
                if (playerTransform.TryGetComponent(out PlayerDummy playerDummy))
                {
                    if (playerDummy.PlayerRef == CurrentOperatingPlayer.Value)
                    {
                        isCurrentOperatingPlayerStillOnline = true;
                    }
                }
            }
            
            if (isCurrentOperatingPlayerStillOnline)
            {
                RPC_NotifyChestOpenedByOtherPlayer(playerRef);
                return;
            }
        }

        // Take the lock before sending the open RPC, so a second request in the same tick sees the
        // chest as occupied.
        CurrentOperatingPlayer = playerRef;
        RPC_OpenChest(playerRef);
        ServerOnChestOpened?.Invoke();
    }

    /// <summary>
    /// Because of RpcTarget, this runs only on the requesting player. It fills local Storage from
    /// the networked array before the inventory UI shows it.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All, InvokeLocal = true, InvokeResim = true)]
    void RPC_OpenChest([RpcTarget] PlayerRef playerRef)
    {
        AllOnBeforeChestOpen?.Invoke();
        Storage.SyncWithItemNetworkStructArray(ItemsNetworkStructArray);
        OpeningRequestPending = false;
        Global.code.uiInventory.Open(this);
        Global.code.uiCombat.HideHint();
        
        PlayAudioAtPos.PlayClipAt(sndOpen, transform.position, 1f, 1f, 5f, 15f, 2f);
    }
    
    /// <summary>
    /// Runs only on the refused player and clears its pending flag so it can ask again later.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All, InvokeLocal = true, InvokeResim = true)]
    void RPC_NotifyChestOpenedByOtherPlayer([RpcTarget] PlayerRef playerRef)
    {
        Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.SomeoneOccupyingHint.GetLocalizedString(), Color.yellow);
        OpeningRequestPending = false;
    }

    /// <summary>
    /// Fills the reusable buffer with the changed slots only. For example, if slots 2 and 5 differ,
    /// entries 0 and 1 are written and a two-element array is sent. The buffer must be at least
    /// MaxItemsAmount long, which Awake and Init provide by sizing it to the capacity.
    /// </summary>
    void NotifyServerChestClosed()
    {
        int changedElementCount = 0;
        for (int index = 0; index < Storage.MaxItemsAmount; index++)
        {
            Item item = Storage.Items[index];
            ItemSaveDataNetworkStruct nwStruct = ItemsNetworkStructArray.Get(index);
            if (!nwStruct.Equals(item))
            {
                _cachedStorageChangeInfos[changedElementCount] = new StorageChangeInfo(index, new ItemSaveDataNetworkStruct(item));
                changedElementCount++;
            }
        }

        // The diff is still built, but no RPC goes out once the runner has shut down.
        if (Mainframe.code.GlobalNetworkingHelper.IsRunnerShutdown)
            return;
        RPC_NotifyClosedChest(_cachedStorageChangeInfos.AsSpan(0, changedElementCount).ToArray());
    }
    
    [Rpc(RpcSources.All | RpcSources.InputAuthority, RpcTargets.StateAuthority, InvokeLocal = true, InvokeResim = true)]
    void RPC_NotifyClosedChest(StorageChangeInfo[] storageChangeInfos)
    {
        // The lock is released before the changes are applied, so another player may request the
        // chest right away.
        CurrentOperatingPlayer = null;
        ApplyStorageChange(storageChangeInfos);
        OnChestClosed?.Invoke();
    }

    /// <summary>
    /// A null array is ignored. Indices outside either the networked array or Storage are dropped
    /// one by one rather than failing the whole batch.
    /// </summary>
    void ApplyStorageChange(StorageChangeInfo[] storageChangeInfos)
    {
        if (storageChangeInfos == null)
            return;

        foreach (var storageChangeInfo in storageChangeInfos)
        {
            int index = storageChangeInfo.Index;
            if (index < 0 || index >= ItemsNetworkStructArray.Length || index >= Storage.MaxItemsAmount)
                continue;

            ItemsNetworkStructArray.Set(index, storageChangeInfo.ItemSaveDataNetworkStruct);
        }
        
        // Brings the server's own Storage back in line with the networked array it just wrote.
        Storage.SyncWithItemNetworkStructArray(ItemsNetworkStructArray);
    }

    [UnityEngine.SerializeField]
    [Networked(OnChanged = nameof(OnChestNameChanged))]
    public NetworkString<_64> ChestName { get; set; }

    [Rpc(RpcSources.All | RpcSources.InputAuthority, RpcTargets.StateAuthority, InvokeLocal = true, InvokeResim = true)]
    public void RPC_ChangeNameOfChest(string chestName)
    {
        ChestName = chestName;
    }

    #endregion

    private StorageChangeInfo[] _cachedStorageChangeInfos = Array.Empty<StorageChangeInfo>();
    private readonly ChestStorageData _cachedChestStorageData = new();
    
    /// <summary>
    /// Preserve stops Unity's code stripping from removing this static handler, which is referenced
    /// only by name in the Networked attribute.
    /// </summary>
    [Preserve]
    static void OnChestNameChanged(Changed<ChestStorage> changed)
    {
        changed.Behaviour.interaction.RefreshDisplay();
    }
    /// <summary>
    /// Returns the same cached instance on every call, so a caller that keeps it will see it
    /// overwritten by the next call.
    /// </summary>
    public ChestStorageData GetChestStorageData(int buildingID)
    {
        _cachedChestStorageData.SetChestStorageData(buildingID, this);
        return _cachedChestStorageData;
    }
    /// <summary>
    /// Sets the networked name, loads the items into Storage, then copies them into the networked
    /// array so clients receive them.
    /// </summary>
    public void LoadChestStorage(ChestStorageData chestStorageData)
    {
        StorageSaveData storageSaveData = chestStorageData.StorageSaveData;
        ChestName = chestStorageData.ChestName;
        Storage.LoadData(storageSaveData);
        SyncItemSaveDataArrayWithStorage();
    }

    public void LoadStorage(StorageSaveData storageSaveData)
    {
        Storage.LoadData(storageSaveData);
        SyncItemSaveDataArrayWithStorage();
    }

    // Networked storage sync
    public void SyncItemSaveDataArrayWithStorage()
    {
        for (int i = 0; i < Storage.Items.Count; i++)
        {
            Item item = Storage.Items[i];
            var nwStruct = ItemsNetworkStructArray.Get(i);
            if (!nwStruct.Equals(item))
            {
                ItemsNetworkStructArray.Set(i, new ItemSaveDataNetworkStruct(item));
            }
        }
    }
}

/// <summary>
/// Snapshot of one chest for saving: its building id, its name and its Storage contents.
/// </summary>
public sealed class ChestStorageData
{
    public int BuildingID;
    public string ChestName;
    public StorageSaveData StorageSaveData;

    public ChestStorageData()
    {
    }
    public ChestStorageData(int buildingID, ChestStorage chestStorage)
    {
        SetChestStorageData(buildingID, chestStorage);
    }

    /// <summary>
    /// Reads the name and the items from the chest at the moment of the call; it keeps no link to
    /// the chest afterwards.
    /// </summary>
    public void SetChestStorageData(int buildingID, ChestStorage chestStorage)
    {
        BuildingID = buildingID;
        ChestName = chestStorage.ChestName.Value;
        StorageSaveData = chestStorage.Storage.GetStorageSaveData();
    }
}
