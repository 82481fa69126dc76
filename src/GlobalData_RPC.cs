/*
 * Covers the lifecycle of the networked global data: Awake seeds defaults, and Spawned registers
 * the instance, seeds the clock and sleep state on the state authority, spawns the host's dummy
 * and hooks player departures. A short delay later, OnAfterGlobalDataSpawned runs the world and
 * player load steps in order. It also sends a client's password check and sync requests, and hands
 * the shared lists to the save data. Location faction sync and the per-tick clock read through
 * CurMinute close the class.
 */
#define ENABLE_LOGS
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

public sealed partial class GlobalData : NetworkBehaviour
{
    private void Awake()
    {
        // Set through the property, so the save data receives level 1.
        ResearchLevel = 1;
        
        ActivationLootTime = 0;
        Yesterday = 0;
    }

    public override void Spawned()
    {
        BrideBexLogger.Log(this, "Spawned Start");

        // Registers this instance, which is how Sleep later reads SleepTime through Mainframe.
        Mainframe.code.M_GlobalData = this;
        
        if (Object.HasStateAuthority)
        {
            CanSleep = false;
            FirstSleep = true;
            // Yesterday starts equal to the current day, so the first minute is not counted as a
            // day rollover.
            Yesterday = GlobalDay = EnviroSkyMgr.instance.GetCurrentDay();
            GlobalHour = EnviroSkyMgr.instance.GetCurrentHour();
            GlobalMinute = EnviroSkyMgr.instance.GetCurrentMinute();
            GlobalSecond = EnviroSkyMgr.instance.GetCurrentSecond();
            // FirstSleep was just set, so this branch always runs. If the hour has already reached
            // SleepHour, sleeping is allowed at once. Otherwise the cooldown is the minutes until
            // SleepHour:SleepMinute; for example, 18:45 with a stored 20:30 gives (20-18)*60 + 30
            // - 45 = 105.
            if (FirstSleep)
            {
                if (GlobalHour >= SleepHour)
                {
                    CanSleep = true;
                }
                else
                {
                    MaxSleepCoolingTime = (SleepHour - GlobalHour) * 60 + SleepMinute - GlobalMinute;
                }
            }

            WorldSpawnPlayer(Runner.LocalPlayer, Runner,
                Global.code.Player.IsFemale);

            // Removing before adding keeps the handler from being subscribed twice.
            Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft -= OnPlayerLeft;
            Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft += OnPlayerLeft;
        }

        SquadIndex = Runner.LocalPlayer;
        IsSqaudLeader = false;
        IsSquadMember = false;
        
        BrideBexLogger.Log(this, "Spawned Successful");

        // Starts the purge of destroyed sleepers one second after spawning, repeating every half
        // second.
        InvokeRepeating("CheckReadyToSleepPeople", 1, 0.5f);
        
        Invoke(nameof(OnAfterGlobalDataSpawned), 0.1f);
    }

    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        base.Despawned(runner, hasState);

        // Like OnDestroy, a server that still holds state closes the session and removes every
        // client.
        if (hasState && Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            Runner.SessionInfo.IsOpen = false;
            DisconnectAllClients();
        }
    }

    /// <summary>
    /// Reads the host's character GUID from the session properties and returns false when it is
    /// missing or cannot be parsed. A copy of the dummy list is scanned, skipping null, invalid or
    /// unspawned entries. Returns true when any dummy's CharacterGuid equals the host GUID.
    /// </summary>
    private bool IsHostPlayerInGame()
    {
        if (!Runner.SessionInfo.Properties.TryGetValue(
                SessionPropertyKeyHelper.GetKey(SessionPropertyKey.ServerHostPlayerIdentifier),
                out SessionProperty guidStringProperty))
        {
            return false;
        }

        if (!Guid.TryParse((string)guidStringProperty, out Guid hostPlayerGuid))
        {
            return false;
        }

        bool isHostPlayerInGame = false;

        foreach (Transform playerDummyTransform in WorldScene.code.allPlayerDummies.items.ToList())
        {
            if (!playerDummyTransform)
            {
                continue;
            }

            if (!playerDummyTransform.TryGetComponent<PlayerDummy>(out PlayerDummy playerDummy))
            {
                continue;
            }

            if (!playerDummy.Object)
            {
                continue;
            }

            if (!playerDummy.Object.IsValid)
            {
                continue;
            }

            if (playerDummy.CharacterGuid != hostPlayerGuid)
            {
                continue;
            }

            isHostPlayerInGame = true;
            break;
        }

        return isHostPlayerInGame;
    }

    /// <summary>
    /// Each load step is wrapped in its own try/catch, so a failure shows a notification and the
    /// later steps still run. The session opens to joiners only after loading. Clients then request
    /// their dummy and the world state from the server.
    /// </summary>
    private async void OnAfterGlobalDataSpawned()
    {
        if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession) //客户端
        {
            RPC_ClientRequestCheckServerPassword(Runner.LocalPlayer, Mainframe.code.NetworkManager.ClientInputPassword);

            BrideBexLogger.Log(this, "Request Check Server Password");
        }

        Mainframe.code.WorldManager.OnWorldSceneLoaded();

        try
        {
            Global.code.PlayerSaveDataManager.OnWorldSceneLoaded();
        }
        catch (Exception e)
        {
            Mainframe.code.ShowNotification("Load Player Error", e.ToString(), false);
        }

        try
        {
            await Mainframe.code.SaveManager.GlobalDataSpawned();
        }
        catch (Exception e)
        {
            Mainframe.code.ShowNotification("Load World Error", e.ToString(), false);
        }

        Mainframe.code.QuestManager.OnWorldSceneLoaded();
        Mainframe.code.RadioSystem.OnWorldSceneLoaded();
        Global.code.AutoSaveManager.OnGlobalDataSpawned();
        Global.code.VoiceChatManager.OnWorldSceneLoaded();
        Global.code.Player.OnWorldSceneLoaded();

        Mainframe.code.NetworkRunnerCallbackManager.HostMigration -= OnHostMigration;
        Mainframe.code.NetworkRunnerCallbackManager.HostMigration += OnHostMigration;

        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            BrideBexLogger.Log(this, "OnAfterGlobalDataSpawned: Set the current session as opened");
            Runner.SessionInfo.IsOpen = true;
        }

        if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession) //If client sides, ask server for data
        {
            RPC_SpawnDummy(Runner.LocalPlayer, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            RPC_ClientRequestSyncDestroyObjects(Runner.LocalPlayer);
            RPC_RequestOfSyncBlueprints(Runner.LocalPlayer);
            RPC_RequestOfSyncUnluckItems(Runner.LocalPlayer);
            RPC_RequestOfSyncLocationFaction(Runner.LocalPlayer);
        }

        // for save 
        _saveGlobalData.M_LearnedBlueprints = M_LearnedBlueprints;
        _saveGlobalData.DestroyObjects = DestroyObjects;
        _saveGlobalData.M_UnlockedResearchItems = M_UnlockedResearchItems;
        _saveGlobalData.AllDiscardedItems = AllDiscardedItems;
        _saveGlobalData.AllDroppedBags = AllDroppedBags;
        _saveGlobalData.AllCollectables = AllCollectables;
    }

    /// <summary>
    /// Disconnect all clients after host migration
    /// </summary>
    /// <param name="runner"></param>
    /// <param name="token"></param>
    private void OnHostMigration(NetworkRunner runner, HostMigrationToken token)
    {
        // Any host migration ends the session on every peer.
        RPC_Disconnect();
    }

    #region SetLocationFaction

    /// <summary>
    /// Resolves each saved location through the save system's reference manager. Entries without a
    /// Location component are skipped.
    /// </summary>
    public void LoadAllLocations(List<LocationData> locationDatas)
    {
        for (int i = 0; i < locationDatas.Count; i++)
        {
            Transform tempTransform = (Transform)ES3Internal.ES3ReferenceMgrBase.Current.Get(locationDatas[i].ID, false);
            if (tempTransform && tempTransform.TryGetComponent<Location>(out var location))
            {
                location.LoadFaction(locationDatas[i]);
            }
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_ChangeLocationFactionType(long id, int type)
    {
        Transform tempTransform = (Transform)ES3Internal.ES3ReferenceMgrBase.Current.Get(id, false);
        if (tempTransform && tempTransform.TryGetComponent<Location>(out var location))
        {
            location.ChangeFaction(type);
        }
    }

    /// <summary>
    /// Request all locations faction to the client
    /// </summary>
    /// <param name="playerRef"></param>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_RequestOfSyncLocationFaction(PlayerRef playerRef)
    {
        List<LocationInfo> locationInfos = new();

        for (int i = 0; i < WorldScene.code.locationsList.Count; i++)
        {
            LocationInfo locationInfo = new LocationInfo();
            locationInfo.LocationID = WorldScene.code.locationsList[i].LocationLongID;
            locationInfo.FactionID = WorldScene.code.locationsList[i].FactionID;
            locationInfos.Add(locationInfo);
        }

        RPC_SyncLocationFaction(playerRef, locationInfos.ToArray());
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_SyncLocationFaction([RpcTarget] PlayerRef playerRef, LocationInfo[] locationInfos)
    {
        for (int i = 0; i < locationInfos.Length; i++)
        {
            var location = WorldScene.code.GetLocationByLongID(locationInfos[i].LocationID);
            location.ChangeFaction(locationInfos[i].FactionID);
        }
    }

    #endregion

    public override void FixedUpdateNetwork()
    {
        // Runs on every peer each network tick, but only the state authority does more than store
        // the minute.
        CurMinute = EnviroSkyMgr.instance.GetCurrentMinute();
    }
}
