/*
 * Holds the world-wide state that every player in a Fusion session shares: the day/night clock,
 * sleep readiness and cooldown, research level, learned blueprints and unlocked research items,
 * destroyed world objects, spawned loot and bags, wires, building placement and squad info. The
 * state-authority instance reads the sky clock each tick through CurMinute and copies day, hour,
 * minute and second into networked properties. Other peers copy those values back into their own
 * sky every frame. Most features use a pair of RPCs: a peer asks the state authority, which either
 * spawns objects or replies with an RPC filtered to the requesting PlayerRef. Several setters
 * mirror their value into the save data object, and large loads are sent in batches with a UniTask
 * yield between batches.
 */
#define ENABLE_LOGS
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Fusion;
using Fusion.Sockets;
using UnityEngine;

public sealed partial class GlobalData : NetworkBehaviour
{
    /// <summary>
    /// Dummy prefab that WorldSpawnPlayer spawns when the isFemale flag is true.
    /// </summary>
    [SerializeField] private NetworkObject FemaleDummyPrefab;
    /// <summary>
    /// Dummy prefab that WorldSpawnPlayer spawns when the isFemale flag is false.
    /// </summary>
    [SerializeField] private NetworkObject MaleDummyPrefab;

    private bool _canSleep;

    /// <summary>
    /// Backing value for ResearchLevel. Awake sets it to 1 through the property, so the save data
    /// is written at startup as well.
    /// </summary>
    [SerializeField]
    private int researchLevel;

    /// <summary>
    /// Player passed to ChangeResearchLevel. The ResearchLevel setter writes it into every research
    /// table's Controller, so it must be assigned before the level changes.
    /// </summary>
    private PlayerRef MekeLevelUpPref;

    #region Global Save Data

    /// <summary>
    /// Resolved through Mainframe on every access. The setters in this class write into it, so
    /// their values are stored with the global save.
    /// </summary>
    private SaveGlobalData _saveGlobalData => Mainframe.code.M_SaveGlobalData;

    // Research Level
    public int ResearchLevel
    {
        get => researchLevel;
        set
        {
            // The local field and the save copy are updated before the scene check. A level set
            // before any world scene exists, as in Awake, is still kept and saved.
            researchLevel = value;

            _saveGlobalData.ResearchLevel = value;

            // Without a world scene there are no research tables to update, so the method stops
            // after saving.
            if (!WorldScene.code)
            {
                return;
            }

            // Every table receives both the requesting player and the new level, so all tables
            // show the same level.
            for (int i = 0; i < WorldScene.code.AllResearchTable.Count; i++)
            {
                WorldScene.code.AllResearchTable[i].Controller = MekeLevelUpPref;
                WorldScene.code.AllResearchTable[i].Level = researchLevel;
            }
        }
    }

    #endregion

    #region Day Night Cycle

    /// <summary>
    /// IDs of world objects destroyed in this session, filled from the save on load and, on the
    /// server, by RPC_DestroyWorldObject. OnAfterGlobalDataSpawned hands this same list to the save
    /// data by reference.
    /// </summary>
    public List<long> DestroyObjects = new List<long>();

    /// <summary>
    /// Batch size for sending destroyed-object IDs to a joining client, one batch per frame.
    /// </summary>
    private const int MaxDestroyObjectsPerFrame = 10;

    /// <summary>
    /// Reused buffer of exactly MaxDestroyObjectsPerFrame slots.
    /// RPC_ClientRequestSyncDestroyObjects fills it before each send.
    /// </summary>
    private readonly long[] _tempDestroyObjects = new long[MaxDestroyObjectsPerFrame];

    /// <summary>
    /// Hour of day at which sleeping becomes possible again. SetNextSleepTime records it at
    /// bedtime, and it is mirrored into the save data.
    /// </summary>
    private int _sleepHour = 0;

    public int SleepHour
    {
        get => _sleepHour;
        set
        {
            _sleepHour = value;
            _saveGlobalData.SleepHour = value;
        }
    }

    /// <summary>
    /// Minute paired with SleepHour. After the first sleep, CanSleep turns on only when the clock
    /// hits this exact hour and minute.
    /// </summary>
    private int _sleepMinute = 0;

    public int SleepMinute
    {
        get => _sleepMinute;
        set
        {
            _sleepMinute = value;
            _saveGlobalData.SleepMinute = value;
        }
    }

    /// <summary>
    /// Number of hours skipped by sleeping. Sleep adds it to the current hour, and SetNextSleepTime
    /// subtracts it from a full day to get the cooldown.
    /// </summary>
    public int SleepTime = 0;

    /// <summary>
    /// Networked flags and clock written only by the state authority. SleepCoolingTime counts the
    /// minutes elapsed in the current cooldown, and MaxSleepCoolingTime is that cooldown's total
    /// length.
    /// </summary>
    [Networked] public bool CanSleep { get; set; }
    [Networked] public bool FirstSleep { get; set; }
    [Networked] public int GlobalDay { get; set; }
    [Networked] public int GlobalHour { get; set; }
    [Networked] public int GlobalMinute { get; set; }
    [Networked] public int GlobalSecond { get; set; }
    [Networked] public int SleepCoolingTime { get; set; }
    [Networked] public int MaxSleepCoolingTime { get; set; }

    /// <summary>
    /// Dummies that have signalled they are ready to sleep. This list is not networked: each peer
    /// builds its own copy from the broadcast RPC_ChangeReadyToSleepCount calls.
    /// </summary>
    public List<PlayerDummy> ReadyToSleepPeople = new List<PlayerDummy>();

    /// <summary>
    /// Scratch slot filled by TryFindObject in RPC_ChangeReadyToSleepCount.
    /// </summary>
    private NetworkObject readyToSleeppDummy;

    /// <summary>
    /// Raised by the state authority once for each in-game minute that CurMinute observes changing.
    /// </summary>
    public Action ChangeTime;

    /// <summary>
    /// Subtracted from Hunger and Thirst when a sleep finishes. Results at or below zero are raised
    /// to 5.
    /// </summary>
    [Tooltip("睡觉消耗的食物量")] public int FoodConsumtion = 0;
    [Tooltip("睡觉消耗的饥渴度")] public float WaterConsumtion = 0.0f;


    /// <summary>
    /// Runs on every peer, so each peer's ready list changes in the same way. Adding ignores
    /// duplicates and removing ignores absent entries. When the ready count equals the number of
    /// player dummies in the scene, every peer clears the list, starts the fade and schedules Sleep
    /// 1.2 seconds later. CancelInvoke keeps a second trigger inside that window from causing a
    /// second Sleep.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_ChangeReadyToSleepCount(NetworkId networkId, bool add)
    {
        if (Runner.TryFindObject(networkId, out readyToSleeppDummy))
        {
            if (add)
            {
                if (!ReadyToSleepPeople.Contains(readyToSleeppDummy.GetComponent<PlayerDummy>()))
                {
                    ReadyToSleepPeople.Add(readyToSleeppDummy.GetComponent<PlayerDummy>());
                }
            }

            if (!add)
            {
                if (ReadyToSleepPeople.Contains(readyToSleeppDummy.GetComponent<PlayerDummy>()))
                {
                    ReadyToSleepPeople.Remove(readyToSleeppDummy.GetComponent<PlayerDummy>());
                }
            }
        }

        // This check runs even when the network ID could not be resolved. For example, with three
        // dummies in the scene, the third add makes the count 3 == 3 and the sleep starts.
        if (ReadyToSleepPeople.Count == WorldScene.code.allPlayerDummies.items.Count)
        {
            ReadyToSleepPeople.Clear();

            Global.code.Player.fadingEffect.Play();

            CancelInvoke("Sleep");
            Invoke("Sleep", 1.2f);
        }
    }

    /// <summary>
    /// Runs on every peer for its own local player. It restores Stamina and Energy to 130, heals 20
    /// and charges food and water, then hands movement and mouse look back to the player and leaves
    /// the bed. Only the state authority moves the clock forward and finishes production, and
    /// clients pick up the new time through SetClientTime.
    /// </summary>
    private void Sleep()
    {
        Global.code.Player.Stamina = 130.0f;

        Global.code.Player.Energy = 130.0f;
        Global.code.Player.AddHealth(20.0f, 3, Vector3.zero, false);
        Global.code.Player.Hunger -= FoodConsumtion;
        Global.code.Player.Thirst -= WaterConsumtion;

        // For example, Hunger 10 with FoodConsumtion 15 gives -5, which is raised to 5. A sleep
        // never leaves hunger or thirst at zero or below.
        if (Global.code.Player.Hunger <= 0.0f)
        {
            Global.code.Player.Hunger = 5.0f;
        }

        if (Global.code.Player.Thirst <= 0.0f)
        {
            Global.code.Player.Thirst = 5.0f;
        }

        FPSPlayer.code.FPSWalkerComponent.enabled = true;
        FPSPlayer.code.MouseLookComponent.enabled = true;
        Global.code.Player.CurBed = null;
        Global.code.uiCombat.IsFocusedInteraction = false;

        if (Object.HasStateAuthority)
        {
            //这个方法要放在前面，如果放在后面，会导致障碍制造完成的代码执行时判断时间有误
            SetNextSleepTime();
            // The current hour is an integer, so minutes are dropped. For example, 22:40 with
            // SleepTime 8 passes 30 to SetTimeOfDay.
            SetCurTime(EnviroSkyMgr.instance.GetCurrentHour() + Mainframe.code.M_GlobalData.SleepTime);

            //睡觉完成任务的结算
            for (int i = 0; i < Global.code.PlayerBuildings.Count; i++)
            {
                // Destroyed buildings still held in the list compare equal to null and are
                // skipped.
                if (Global.code.PlayerBuildings[i] == null)
                {
                    continue;
                }

                // The else-if chain means each building is handled by the first matching component
                // only. A running Gridiron is finished by filling its production timer. The other
                // types are finished with SetTimeDone when they are working or processing.
                if (Global.code.PlayerBuildings[i].TryGetComponent<Gridiron>(out var gridiron))
                {
                    if (gridiron.IsCooking)
                    {
                        gridiron.ProductionTimer = gridiron.MaxProductionTimer;
                    }
                }
                else if (Global.code.PlayerBuildings[i].TryGetComponent<Workstation>(out var workstation))
                {
                    if (workstation.IsWorking)
                    {
                        workstation.SetTimeDone();
                    }
                }
                else if (Global.code.PlayerBuildings[i].TryGetComponent<WaterDistriller>(out var waterDistriller))
                {
                    if (waterDistriller.IsWorking)
                    {
                        waterDistriller.SetTimeDone();
                    }
                }
                else if (Global.code.PlayerBuildings[i].TryGetComponent<Sawmill>(out var sawmill))
                {
                    if (sawmill.IsWorking)
                    {
                        sawmill.SetTimeDone();
                    }
                }
                else if (Global.code.PlayerBuildings[i].TryGetComponent<Furnace>(out var furnace))
                {
                    if (furnace.IsProcessing)
                    {
                        furnace.SetTimeDone();
                    }
                }
                else if (Global.code.PlayerBuildings[i].TryGetComponent<SteelFurnace>(out var steelFurnace))
                {
                    if (steelFurnace.IsProcessing)
                    {
                        steelFurnace.SetTimeDone();
                    }
                }
            }
        }

        // Cancels any current attack on every peer where GameLogics exists, whether or not it
        // holds authority.
        if (GameLogics.code)
        {
            GameLogics.code.CancelAttack();
        }
    }

    /// <summary>
    /// Starts a new cooldown: the counter is reset, and the length is a day minus the hours slept.
    /// For example, SleepTime 8 gives 1440 - 480 = 960 minutes. The bedtime hour and minute are
    /// recorded before Sleep moves the clock, so sleeping becomes possible again when the clock
    /// next reaches that same time of day.
    /// </summary>
    public void SetNextSleepTime()
    {
        SleepCoolingTime = 0;
        FirstSleep = false;
        MaxSleepCoolingTime = 1440 - SleepTime * 60;
        SleepHour = EnviroSkyMgr.instance.GetCurrentHour();
        SleepMinute = EnviroSkyMgr.instance.GetCurrentMinute();
        CanSleep = false;
    }

    /// <summary>
    /// Last in-game day the state authority has seen. Spawned seeds it with the current day, so a
    /// session's first minute is not counted as a new day.
    /// </summary>
    public int Yesterday;
    /// <summary>
    /// Number of day rollovers since loot was last reset. It is compared with the world's loot
    /// respawn interval.
    /// </summary>
    public int ActivationLootTime;

    /// <summary>
    /// Set from FixedUpdateNetwork on every peer. Because of the early return, the body runs once
    /// per in-game minute. Non-authority peers only store the value. The authority also counts
    /// days, copies the clock into networked properties, decides CanSleep and raises ChangeTime.
    /// </summary>
    public int CurMinute
    {
        get => curMinute;
        set
        {
            if (curMinute == value)
            {
                return;
            }

            curMinute = value;

            if (Object.HasStateAuthority)
            {
                GlobalDay = EnviroSkyMgr.instance.GetCurrentDay();

                // On a day change the counter grows by one. For example, with
                // LootRespawnIntervalInDays 3, the third rollover resets the counter to 0 and
                // broadcasts a loot reset with ratio 0.15.
                if (Yesterday != GlobalDay)
                {
                    ActivationLootTime++;

                    if (ActivationLootTime >= Mainframe.code.WorldManager.LootRespawnIntervalInDays)
                    {
                        ActivationLootTime = 0;
                        RPC_ResetWorldObjects(0.15f);
                    }

                    Yesterday = GlobalDay;
                }

                GlobalHour = EnviroSkyMgr.instance.GetCurrentHour();
                GlobalMinute = EnviroSkyMgr.instance.GetCurrentMinute();
                GlobalSecond = EnviroSkyMgr.instance.GetCurrentSecond();
                // Before the first sleep, sleeping is allowed once the hour reaches SleepHour;
                // otherwise the cooldown counter keeps rising. After the first sleep, the exact
                // hour and minute must match, and a match also zeroes the counter. CanSleep is
                // never cleared here; only SetNextSleepTime turns it off.
                if (FirstSleep)
                {
                    if (GlobalHour >= SleepHour)
                    {
                        CanSleep = true;
                    }
                    else
                    {
                        SleepCoolingTime++;
                    }
                }
                else
                {
                    if (SleepHour == EnviroSkyMgr.instance.GetCurrentHour() && SleepMinute == curMinute)
                    {
                        CanSleep = true;
                        SleepCoolingTime = 0;
                    }
                    else
                    {
                        SleepCoolingTime++;
                    }
                }

                ChangeTime?.Invoke();
            }
        }
    }

    /// <summary>
    /// Starts at 0, so a first reading of minute 0 counts as no change and does nothing.
    /// </summary>
    private int curMinute;

    private void Update()
    {
        // Object is null until this behaviour is attached to a spawned network object, so the
        // clock copy waits for that. The state authority is the clock source and skips this step.
        if (Object && !Object.HasStateAuthority)
        {
            SetClientTime();
        }
        // The next tutorial bottle drifts up once the interval has passed since the last one was opened.
        if (!driftingBottle && (generateTutorialBottleTimer += Time.deltaTime) >= GenerateTutorialBottleInterval)
        {
            GenerateTutorialBottle();
        }
    }

    /// <summary>
    /// Writes to the sky only when the day, hour, minute or second differs from the networked
    /// values, so an unchanged clock is not reset every frame.
    /// </summary>
    private void SetClientTime()
    {
        if (EnviroSkyMgr.instance.GetCurrentDay() == GlobalDay
            && EnviroSkyMgr.instance.GetCurrentHour() == GlobalHour
            && EnviroSkyMgr.instance.GetCurrentMinute() == GlobalMinute
            && EnviroSkyMgr.instance.GetCurrentSecond() == GlobalSecond)
        {
            return;
        }

        EnviroSkyMgr.instance.SetTime(2023, GlobalDay, GlobalHour, GlobalMinute, GlobalSecond);
    }

    /// <summary>
    /// Sets the sky's time of day in hours. Sleep uses it to jump the clock forward.
    /// </summary>
    public void SetCurTime(float time)
    {
        EnviroSkyMgr.instance.SetTimeOfDay(time);
    }

    /// <summary>
    /// Called every 0.5 seconds, starting one second after Spawned. It drops destroyed dummies so
    /// that players who left do not count toward the ready-to-sleep total. The index moves on only
    /// when nothing was removed, so the entry that shifts into the emptied slot is also checked.
    /// </summary>
    private void CheckReadyToSleepPeople()
    {
        if (ReadyToSleepPeople.Count == 0)
        {
            return;
        }

        int index = 0;
        while (index < ReadyToSleepPeople.Count)
        {
            if (ReadyToSleepPeople[index] == null)
            {
                ReadyToSleepPeople.RemoveAt(index);
            }
            else
            {
                index++;
            }
        }
    }

    #endregion

    #region Unlock blueprints

    /// <summary>
    /// Blueprint IDs shared by the whole world. They are consulted only when research is shared and
    /// are handed to the save data by reference.
    /// </summary>
    public List<int> M_LearnedBlueprints = new List<int>();

    /// <summary>
    /// Replaces the list reference rather than copying into it.
    /// </summary>
    public void SetLearnedBlueprints(List<int> ids)
    {
        M_LearnedBlueprints = ids;
    }

    /// <summary>
    /// Records the blueprint on the local player and broadcasts it to the shared list, so both
    /// lists stay current whichever mode is active. Always returns true.
    /// </summary>
    public bool AddLearnedBlueprint(int blueprintId)
    {
        Global.code.Player.AddLearnedBlueprint(blueprintId);
        RPC_AddLearnedBlueprints(blueprintId);

        return true;
    }

    [Rpc]
    public void RPC_AddLearnedBlueprints(int itemId)
    {
        // Duplicates are ignored, so repeated broadcasts of the same ID keep a single entry.
        if (!M_LearnedBlueprints.Contains(itemId))
        {
            M_LearnedBlueprints.Add(itemId);
        }
    }

    /// <summary>
    /// The WorldManager's research-sharing setting decides whether the shared list or the local
    /// player's own list is checked.
    /// </summary>
    public bool HasBlueprint(int itemId)
    {
        if (Mainframe.code.WorldManager.IsResearchShared)
        {
            if (M_LearnedBlueprints.Contains(itemId))
            {
                return true;
            }
        }
        else
        {
            if (Global.code.Player.LearnedBlueprints.Contains(itemId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans each learned blueprint ID in the active list. IDs missing from the item dictionary are
    /// logged and skipped. If the target has an Item, its ItemID is matched against the blueprint's
    /// UnlockItems; otherwise a BuildingPiece's BuildingID is matched against UnlockBuildings.
    /// Returns true at the first match, and false when nothing matches or the target has neither
    /// component.
    /// </summary>
    public bool IfLearnedBlueprint(Transform itemTransformNeedsToCheck)
    {
        List<int> itemIds = Mainframe.code.WorldManager.IsResearchShared
            ? M_LearnedBlueprints
            : Global.code.Player.LearnedBlueprints;

        for (int i = 0; i < itemIds.Count; i++)
        {
            if (RM.code.ItemDictionary.TryGetValue(itemIds[i], out Item itemReferrence) == false)
            {
                BrideBexLogger.LogError(this, $"蓝图ID{itemIds[i]}不存在");
                continue;
            }

            if (itemReferrence && itemReferrence.TryGetComponent<Blueprint>(out Blueprint blueprintReferrence))
            {
                if (itemTransformNeedsToCheck.TryGetComponent<Item>(out Item itemNeedsCheck))
                {
                    if (blueprintReferrence.UnlockItems.Any(unlockItem => unlockItem.ItemID == itemNeedsCheck.ItemID))
                    {
                        return true;
                    }
                }
                else if (itemTransformNeedsToCheck.TryGetComponent<BuildingPiece>(out BuildingPiece buildingPieceNeedsCheck))
                {
                    if (blueprintReferrence.UnlockBuildings.Any(buildingPiece =>
                            buildingPiece.BuildingID == buildingPieceNeedsCheck.BuildingID))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Runs on the state authority and replies with the whole shared list, tagged with the
    /// requester.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_RequestOfSyncBlueprints(PlayerRef playerRef)
    {
        RPC_SyncBlueprintss(playerRef, M_LearnedBlueprints.ToArray());
    }

    /// <summary>
    /// Broadcast to all peers, but only the requesting player replaces its list. The list is
    /// replaced, not merged.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_SyncBlueprintss(PlayerRef playerRef, int[] blueprints)
    {
        if (playerRef == Runner.LocalPlayer)
        {
            M_LearnedBlueprints = blueprints.ToList();
        }
    }

    #endregion

    #region Unlock Research Items

    /// <summary>
    /// Research item IDs shared by the whole world. They are consulted only when research is shared
    /// and are handed to the save data by reference.
    /// </summary>
    public List<int> M_UnlockedResearchItems = new();

    public void SetUnlockItems(List<int> ids)
    {
        M_UnlockedResearchItems = ids;
    }

    /// <summary>
    /// Adds the item only if IfUnlockItem, under the current sharing mode, reports it missing. It
    /// then broadcasts the ID and records it on the local player. Returns whether the item was
    /// added.
    /// </summary>
    public bool AddUnlockItem(int itemId)
    {
        if (!IfUnlockItem(itemId))
        {
            RPC_AddUnlockItem(itemId);
            Global.code.Player.AddUnlockItems(itemId);

            return true;
        }

        return false;
    }

    [Rpc]
    public void RPC_AddUnlockItem(int itemId)
    {
        // There is no duplicate check here; the IfUnlockItem test in AddUnlockItem is the only
        // guard before this call.
        M_UnlockedResearchItems.Add(itemId);
    }

    /// <summary>
    /// Like HasBlueprint, checks the shared list or the local player's list depending on the
    /// research-sharing setting.
    /// </summary>
    public bool IfUnlockItem(int itemId)
    {
        if (Mainframe.code.WorldManager.IsResearchShared)
        {
            if (M_UnlockedResearchItems.Contains(itemId))
            {
                return true;
            }
        }
        else
        {
            if (Global.code.Player.UnlockedItems.Contains(itemId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same request-and-reply pattern as the blueprint sync: the state authority sends the full
    /// list, and only the requester replaces its own.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_RequestOfSyncUnluckItems(PlayerRef playerRef)
    {
        RPC_SyncUnluckItems(playerRef, M_UnlockedResearchItems.ToArray());
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_SyncUnluckItems(PlayerRef playerRef, int[] unlockedResearchItems)
    {
        if (playerRef == Runner.LocalPlayer)
        {
            M_UnlockedResearchItems = unlockedResearchItems.ToList();
        }
    }
    
    #endregion

    #region Destroy World Objects

    /// <summary>
    /// Used when a save is loaded. It adopts the saved list as DestroyObjects and removes each
    /// listed object from the scene with explosions turned off.
    /// </summary>
    public void SetDestroyItemOnLoad(List<long> longs)
    {
        DestroyObjects = longs;
        SetDestroyedObjects(longs);
    }

    /// <summary>
    /// Appends without checking for duplicates.
    /// </summary>
    public void AddDestroyItemPos(long Value)
    {
        DestroyObjects.Add(Value);
    }

    /// <summary>
    /// 加载阶段，存档重新生成破坏掉的物品
    /// </summary>
    /// <param name="Longs"></param>
    private void SetDestroyedObjects(List<long> longs)
    {
        for (int j = 0; j < longs.Count; j++)
        {
            DestroyWorldObject(longs[j], false);
        }
    }

    /// <summary>
    /// 加载阶段，存档重新生成破坏掉的物品
    /// </summary>
    /// <param name="Value"></param>
    private void SetDestroyedObjects(long Value)
    {
        DestroyWorldObject(Value, false);
    }

    /// <summary>
    /// Runs on the state authority for a joining client. It returns when there is no Global, in a
    /// single-player session, or when this peer is not the server in a game session. For example,
    /// 23 IDs go out as two full batches of 10, each followed by a one-frame yield, then a final
    /// send of the last 3.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public async void RPC_ClientRequestSyncDestroyObjects(PlayerRef playerRef)
    {
        if (!Global.code)
        {
            return;
        }

        if (Mainframe.code.GlobalNetworkingHelper.IsInSinglePlayerGameSession)
        {
            return;
        }

        if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession) return;

        //若销毁物体列表较大，会超过Mtu大小的回复，需要对其进行分割
        int tempCount = 0;
        for (int i = 0; i < DestroyObjects.Count; i++)
        {
            _tempDestroyObjects[tempCount] = DestroyObjects[i];
            tempCount++;
            if (tempCount >= MaxDestroyObjectsPerFrame)
            {
                RPC_ClientDestroyObjects(playerRef, _tempDestroyObjects);
                tempCount = 0;
                await UniTask.Yield();
            }
        }

        if (tempCount > 0)
        {
            // Only the first tempCount entries are copied, so leftover IDs from the previous full
            // batch still sitting in the buffer are not sent again.
            RPC_ClientDestroyObjects(playerRef, _tempDestroyObjects.Take(tempCount).ToArray());
        }
    }


    /// <summary>
    /// The RpcTarget parameter delivers this call only to the named player. That player removes
    /// each object without an explosion effect.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RPC_ClientDestroyObjects([RpcTarget] PlayerRef playerRef, long[] destroyedObjectRefArray)
    {
        foreach (var destroyedObjectRef in destroyedObjectRefArray)
        {
            DestroyWorldObject(destroyedObjectRef, false);
        }
    }

    #endregion

    #region Sync Loaded Discarded Items

    /// <summary>
    /// Prefab spawned for each discarded item in RPC_RequestSpawnDiscardedItem.
    /// </summary>
    [Header("DiscardedItem")] [SerializeField]
    private DiscardedItem pfDiscardedItem;

    /// <summary>
    /// Discarded items spawned by the state authority. The list is handed to the save data by
    /// reference.
    /// </summary>
    public List<DiscardedItem> AllDiscardedItems = new List<DiscardedItem>();
    /// <summary>
    /// Discarded items that can still be taken, keyed by network ID. A take request succeeds only
    /// for an ID present here.
    /// </summary>
    public Dictionary<NetworkId, DiscardedItem> SpawnedDiscardedItems = new();
    /// <summary>
    /// The requester's pending pick-ups, keyed by object ID. RPC_PickUpDiscardedItemResult turns an
    /// entry into an inventory item.
    /// </summary>
    public Dictionary<NetworkId, ItemSaveDataNetworkStruct> RequestGettingDiscardItemDict = new();


    private const int MaxDiscardItemsPerFrame = 30;

    private int discardItemsCount = 0;

    /// <summary>
    /// Sends one spawn request per saved item and yields a frame after every 30. For example, 65
    /// items yield after the 30th and the 60th request.
    /// </summary>
    public async void LoadAllDiscardItemsAsync(List<DiscardedItemData> discardedItemDates)
    {
        discardItemsCount = 0;
        for (int i = 0; i < discardedItemDates.Count; i++)
        {
            RPC_RequestSpawnDiscardedItem(new ItemSaveDataNetworkStruct(discardedItemDates[i].itemSaveData), discardedItemDates[i].Pos);
            discardItemsCount++;
            if (discardItemsCount >= MaxDiscardItemsPerFrame)
            {
                await UniTask.Yield();
                discardItemsCount = 0;
            }
        }
    }

    #endregion

    #region Collectable Sync

    /// <summary>
    /// Collectables known to the world. The list is handed to the save data by reference.
    /// </summary>
    public List<CollectableData> AllCollectables = new List<CollectableData>();

    /// <summary>
    /// Each of these three prefabs is matched against saved collectables by its object name in
    /// RPC_GenerateCollectables.
    /// </summary>
    public NetworkObject BranchRigid;
    public NetworkObject Branch;
    public NetworkObject CollectableLog;

    private const int MaxCollectablesPerFrame = 30;

    private int collectablesCount = 0;

    /// <summary>
    /// Same batching as the discarded items: one RPC per collectable and a yield after every 30.
    /// </summary>
    public async void LoadAllCollectablesAsync(List<CollectableData> collectableDatas)
    {
        collectablesCount = 0;
        for (int i = 0; i < collectableDatas.Count; i++)
        {
            RPC_GenerateCollectables(collectableDatas[i].ItemName, collectableDatas[i].Pos);
            collectablesCount++;
            if (collectablesCount >= MaxCollectablesPerFrame)
            {
                await UniTask.Yield();
                collectablesCount = 0;
            }
        }
    }

    /// <summary>
    /// Runs on the state authority. The saved name is compared with each prefab's name, and an
    /// unknown name spawns nothing. A spawned collectable registers itself through
    /// AddToAllCollectables.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_GenerateCollectables(string itemName, Vector3 pos)
    {
        NetworkObject CollectableTransform = null;
        if (itemName == BranchRigid.name)
        {
            CollectableTransform = BranchRigid;
        }
        else if (itemName == Branch.name)
        {
            CollectableTransform = Branch;
        }
        else if (itemName == CollectableLog.name)
        {
            CollectableTransform = CollectableLog;
        }

        if (CollectableTransform != null)
        {
            var go = Runner.Spawn(CollectableTransform, pos, Quaternion.identity);
            go.GetComponent<Collectable>().AddToAllCollectables();
        }
    }

    #endregion

    #region DroppedBagSync

    /// <summary>
    /// Dropped bags known to the world. The list is handed to the save data by reference.
    /// </summary>
    public List<DroppedBagData> AllDroppedBags = new List<DroppedBagData>();

    public NetworkObject DeathBox;
    public NetworkObject StorageBox;
    private const int MaxAllDroppedBagsPerFrame = 10;

    /// <summary>
    /// Converts each saved bag's items into network structs and spawns the bag directly with
    /// Runner.Spawn, not through an RPC. It yields after every 10 bags.
    /// </summary>
    public async void GenerateLoadedDroppedBagsAsync(List<DroppedBagData> droppedBagDataList)
    {
        int dropBagCount = 0;
        for (int i = 0; i < droppedBagDataList.Count; i++)
        {
            DroppedBagData droppedBagData = droppedBagDataList[i];

            ItemSaveDataNetworkStruct[] items = new ItemSaveDataNetworkStruct[droppedBagData.items.Count];
            for (int j = 0; j < droppedBagData.items.Count; j++)
            {
                items[j] = new ItemSaveDataNetworkStruct(droppedBagData.items[j]);
            }

            GenerateLoadedDroppedBag(items, droppedBagDataList[i].Pos, droppedBagDataList[i].playerName,
                droppedBagDataList[i].IsDeathBag);

            dropBagCount++;
            if (dropBagCount >= MaxAllDroppedBagsPerFrame)
            {
                await UniTask.Yield();
                dropBagCount = 0;
            }
        }
    }

    /// <summary>
    /// Runs on the state authority. isDeathBox chooses the DeathBox or StorageBox prefab, and
    /// bagName is passed to the bag's Init.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_GenerateDroppedBag(ItemSaveDataNetworkStruct[] items, Vector3 pos, bool isDeathBox = false,
        string bagName = "")
    {
        BrideBexLogger.Log(this, "RPC_GenerateDroppedBag " + bagName);
        DroppedBag droppedBag;
        if (isDeathBox)
        {
            droppedBag = Runner.Spawn(DeathBox, pos, Quaternion.identity).GetComponent<DroppedBag>();
        }
        else
        {
            droppedBag = Runner.Spawn(StorageBox, pos, Quaternion.identity).GetComponent<DroppedBag>();
        }

        droppedBag.Init(items, bagName);
    }

    /// <summary>
    /// Same spawn as RPC_GenerateDroppedBag, but called locally while a save loads. The saved
    /// player name becomes the bag's name.
    /// </summary>
    public void GenerateLoadedDroppedBag(ItemSaveDataNetworkStruct[] items, Vector3 pos, string playerName,
        bool isDeathBox)
    {
        DroppedBag droppedBag;
        if (isDeathBox)
        {
            droppedBag = Runner.Spawn(DeathBox, pos, Quaternion.identity).GetComponent<DroppedBag>();
        }
        else
        {
            droppedBag = Runner.Spawn(StorageBox, pos, Quaternion.identity).GetComponent<DroppedBag>();
        }

        droppedBag.Init(items, playerName);
    }

    #endregion

    #region Team Feature

    /// <summary>
    /// Spawned and ResetTeamState set this to the local PlayerRef, so a player on their own uses
    /// their own ID as squad index. A member takes the inviter's ID instead.
    /// </summary>
    [Header("组队相关")]
    public int SquadIndex = 0;

    public string SquadName;
    public int SquadCapcity = 0;
    public bool IsSqaudLeader = false;
    public bool IsSquadMember = false;

    public List<string> MembersName = new List<string>();
    public List<PlayerRef> MembersID = new List<PlayerRef>();

    /// <summary>
    /// Staging values for a pending invitation. AcceptInvitation reads them and copies the lists
    /// into the public member fields.
    /// </summary>
    private int inviterID;
    private string squadName;
    private List<string> membersName = new List<string>();
    private List<PlayerRef> membersID = new List<PlayerRef>();

    /// <summary>
    /// Makes the local player the leader and appends them to the member lists. The lists are not
    /// cleared first.
    /// </summary>
    public void CreateSquad(string _squadName, int squadIndex, int capcity)
    {
        SquadName = _squadName;
        SquadIndex = squadIndex;
        SquadCapcity = capcity;
        IsSqaudLeader = true;
        MembersName.Add(Global.code.Player.CharacterName);
        MembersID.Add(Runner.LocalPlayer);
    }

    public void Invite(int ID)
    {
        // Once the member count equals capacity, a red hint is shown and nothing else happens.
        if (MembersName.Count == SquadCapcity)
        {
            Global.code.uiCombat.AddHint("Member Max!", Color.red);
            return;
        }
    }

    /// <summary>
    /// Adds the local player to the staged lists, then points the public lists at those same list
    /// objects. It shows the squad panel as a non-leader, adopts the inviter's ID as squad index,
    /// marks the player as a member and tells the player's dummy about the new squad ID.
    /// </summary>
    public void AcceptInvitation()
    {
        membersName.Add(Global.code.Player.CharacterName);
        membersID.Add(Runner.LocalPlayer);

        MembersName = membersName;
        MembersID = membersID;

        Global.code.uiCombat.ShowSqaudInfo(squadName, membersName, false);
        Global.code.uiCombat.HideQuestionPenal();

        SquadIndex = inviterID;
        IsSquadMember = true;
        Global.code.Player.playerDummy.ChangeSqaudID(SquadIndex);
    }

    public void RefuseInvitation()
    {
        Global.code.uiCombat.HideQuestionPenal();
        SquadIndex = inviterID;
        Global.code.uiCombat.HideQuestionPenal();
    }

   
    public void DismissTeam()
    {
        
    }

    /// <summary>
    /// Returns the local player to solo state: own PlayerRef as squad index, no role, empty name
    /// and member lists, hidden squad panel, and the dummy updated to match.
    /// </summary>
    void ResetTeamState()
    {
        SquadIndex = Runner.LocalPlayer;
        IsSqaudLeader = false;
        IsSquadMember = false;
        SquadName = string.Empty;
        MembersName.Clear();
        MembersID.Clear();
        Global.code.uiCombat.HideSqaudPenal();
        Global.code.Player.playerDummy.ChangeSqaudID(Runner.LocalPlayer);
    }

    public void LeaveTeam()
    {
        
    }

    /// <summary>
    /// Ignores the local player's own departure. Otherwise it removes the leaver's PlayerRef, finds
    /// the dummy with that PlayerRef and removes its character name. The panel is then redrawn,
    /// with the leader flag set when SquadIndex equals the local player.
    /// </summary>
    public void OnLeaveTeam(PlayerRef id)
    {
        if (id == Runner.LocalPlayer) return;
        if (MembersID.Contains(id)) MembersID.Remove(id);
        string name = WorldScene.code.allPlayerDummies.items
            .Find(t => t.GetComponent<PlayerDummy>().PlayerRef == id).GetComponent<PlayerDummy>().CharacterName;
        if (MembersName.Contains(name)) MembersName.Remove(name);
        if (SquadIndex == Runner.LocalPlayer)
        {
            Global.code.uiCombat.ShowSqaudInfo(SquadName, MembersName, true);
        }
        else
        {
            Global.code.uiCombat.ShowSqaudInfo(SquadName, MembersName, false);
        }
    }

    #endregion

    #region Building ConstructionEvent

    private NetworkObject buildingSocketEntity;
    private NetworkObject supportPiece;

    /// <summary>
    /// Adds the local player and the current character GUID, then forwards the placement to the
    /// state authority.
    /// </summary>
    public void GlobalBuildingPieceEvent(NetworkObjectGuid networkPrefabId, Vector3 pos, Quaternion quaternion,
        NetworkId socketNetworkId, string socketName, NetworkId supportNetworkId)
    {
        RPC_GlobalBuildingPieceEvent(networkPrefabId, pos, quaternion, Runner.LocalPlayer,
            socketNetworkId, socketName, supportNetworkId, Mainframe.code.SaveManager.CurrentCharacterGuid);
    }

    /// <summary>
    /// Runs on the state authority. It spawns the piece with the requester as input authority,
    /// finds the socket by child name under the socket object and resolves the supporting piece.
    /// Either lookup can leave a null, and the results go to the authority's own build helper.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_GlobalBuildingPieceEvent(NetworkObjectGuid networkPrefabId, Vector3 pos, Quaternion quaternion,
        PlayerRef playerRef, NetworkId socketNetworkId, string socketName, NetworkId supportNetworkId, Guid creater)
    {
        GameObject prefab = null;
        prefab = Runner.Spawn(networkPrefabId, pos, quaternion, playerRef).gameObject;

        Socket socket = null;

        if (Runner.TryFindObject(socketNetworkId, out buildingSocketEntity))
        {
            socket = buildingSocketEntity ? buildingSocketEntity.transform.Find(socketName).GetComponent<Socket>() : null;
        }

        BuildingPiece supportPiecebuildingPiece = null;

        if (Runner.TryFindObject(supportNetworkId, out supportPiece))
        {
            supportPiecebuildingPiece = supportPiece.GetComponent<BuildingPiece>();
        }

        Global.code.Player.MyBuildController.m_BuildingHelpers.BoltPlacePiece(prefab, socket, playerRef,
            supportPiecebuildingPiece, creater);
    }

    #endregion

    #region Wire

    /// <summary>
    /// Scratch slots reused by the wire RPCs when they resolve network IDs.
    /// </summary>
    private NetworkObject startObject;
    private NetworkObject endObject;
    private WireComponent wireComponentStart;
    private WireComponent wireComponentEnd;

    /// <summary>
    /// Broadcasts to every peer. Each peer builds its own wire with Utility.Instantiate, so the
    /// wire itself is not a network object.
    /// </summary>
    public void WireConnect(NetworkId start, NetworkId end, Vector3[] points, int startIndex, int endIndex)
    {
        RPC_WireConnect(Runner.LocalPlayer, start, end, points, startIndex, endIndex);
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_WireConnect(PlayerRef playerRef, NetworkId start, NetworkId end, Vector3[] points, int startIndex,
        int endIndex)
    {
        if (Runner.TryFindObject(start, out startObject) &&
            Runner.TryFindObject(end, out endObject))
        {
            BrideBexLogger.Log(this, "startObject " + startObject.name);
            BrideBexLogger.Log(this, "endObject " + endObject.name);
            wireComponentStart = startObject.GetComponent<WireComponent>();
            wireComponentEnd = endObject.GetComponent<WireComponent>();
            if (wireComponentStart && wireComponentEnd)
            {
                BrideBexLogger.Log(this, $"连接电线{wireComponentStart.name}" + "  " + wireComponentEnd.name,
                    Color.blue);
                // Both indices must be within the point lists. For example, a component with 4
                // connect points accepts indices 0 to 3.
                if (wireComponentStart.ConnectPoints.Count - 1 >= startIndex &&
                    wireComponentEnd.ConnectPoints.Count - 1 >= endIndex)
                {
                    var wire = Utility.Instantiate(RM.code.WirePrefab);
                    wire.CreateDisplayModel(points);
                    //设置两端的接入点
                    wire.StartIndex = startIndex;
                    wire.EndIndex = endIndex;
                    wire.WirePoints = points;

                    wireComponentStart.Connect(wireComponentEnd, startIndex, endIndex, wire);
                }
                else
                {
                    BrideBexLogger.LogError(this,
                        $"连接电线{wireComponentStart.name}{startIndex}" + "  " + $"{wireComponentEnd.name}{endIndex}" + " 错误",
                        Color.red);
                }
            }
        }
    }

    public void WireDisconnect(NetworkId start, NetworkId end)
    {
        RPC_WireDisconnect(start, end);
    }


    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_WireDisconnect(NetworkId start, NetworkId end)
    {
        // Both endpoints must resolve on this peer before the disconnect runs.
        if (Runner.TryFindObject(start, out startObject) &&
            Runner.TryFindObject(end, out endObject))
        {
            startObject.GetComponent<WireComponent>().RPCDisconnect(endObject.GetComponent<WireComponent>());
        }
    }

    public void WireDisconnectAll(NetworkId start)
    {
        RPC_WireDisconnectAll(start);
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_WireDisconnectAll(NetworkId start)
    {
        if (Runner.TryFindObject(start, out startObject))
        {
            startObject.GetComponent<WireComponent>().RPCDisconnectAll();
        }
    }

    #endregion

    #region Destroy World Object

    /// <summary>
    /// Broadcasts the destruction to all peers, each of which removes the object locally.
    /// </summary>
    public void CreateGlobalEventDestroyWorldObject(long value)
    {
        RPC_DestroyWorldObject(value);
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_DestroyWorldObject(long value)
    {
        DestroyWorldObject(value);
        // Only the server records the ID. That list later serves joining clients and the save.
        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            AddDestroyItemPos(value);
        }
    }

    /// <summary>
    /// Resolves the ID through the save system's reference manager, and logs and returns if no
    /// object is found. The checks are independent ifs, so an object with several of these
    /// components has each one told to explode. A ground Item is destroyed outright.
    /// </summary>
    public void DestroyWorldObject(long ItemiD, bool needToExplode = true)
    {
        Transform Obj = (Transform)ES3Internal.ES3ReferenceMgrBase.Current.Get(ItemiD, false);
        if (!Obj)
        {
            BrideBexLogger.Log(this, string.Format("Cannot find Object with id {0}.", ItemiD));
            return;
        }

        if (Obj.TryGetComponent<CollectableContinuingInteraction>(out var continuingInteraction))
        {
            continuingInteraction.Explode(needToExplode);
        }

        // Destroy Chest
        if (Obj.TryGetComponent<Chest>(out var chestObj))
        {
            chestObj.Explode(needToExplode);
        }

        // Destroy Scavengeable
        if (Obj.TryGetComponent<Scavengeable>(out var scavngeableObj))
        {
            scavngeableObj.Explode(needToExplode);
        }

        if (Obj.TryGetComponent<Breakable>(out var breakableObj))
        {
            breakableObj.Explode(needToExplode);
        }

        if (Obj.TryGetComponent<Item>(out var groundItemObj))
        {
            Destroy(groundItemObj.gameObject);
        }
    }


    /// <summary>
    /// Sent by the state authority to all peers. Each location reactivates its loot using the given
    /// ratio.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ResetWorldObjects(float ratio)
    {
        for (int i = 0; i < WorldScene.code.locationsList.Count; i++)
        {
            WorldScene.code.locationsList[i].ReactivateLoots(ratio);
        }
    }

    #endregion

    #region Destroy World Object

    /// <summary>
    /// Asks the state authority to despawn a network object, since despawning is done there.
    /// </summary>
    public void DestroySceneObject(NetworkObject networkObject)
    {
        RPC_DestroySceneObject(networkObject);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_DestroySceneObject(NetworkObject networkObject)
    {
        Runner.Despawn(networkObject);
    }
    #endregion
    
    #region Tutorial
    [Header("教程相关")]
    int tutorialIndex=0;
    /// <summary>
    /// Mirrored into the save data on every set.
    /// </summary>
    public int TutorialIndex
    {
        get { return tutorialIndex;}
        set
        {
            tutorialIndex = value;
            _saveGlobalData.TutorialIndex = value;
        }
    }
    public int MaxTutorialIndex;
    /// <summary>
    /// Advances the tutorial and hands movement, mouse look and interaction back to the player.
    /// </summary>
    public void SetTutorialIndex(int index)
    {
        TutorialIndex = index;
        FPSPlayer.code.FPSWalkerComponent.enabled = true;
        FPSPlayer.code.MouseLookComponent.enabled = true;
        Global.code.uiCombat.IsFocusedInteraction = false;
    }
    /// <summary>
    /// Prefab instantiated for each tutorial bottle.
    /// </summary>
    public Transform DriftingBottle;
    /// <summary>
    /// Seconds to wait after a bottle is gone before the next one appears. Update adds to
    /// generateTutorialBottleTimer only while no bottle exists.
    /// </summary>
    public int GenerateTutorialBottleInterval;
    DriftingBottle driftingBottle;
    public float generateTutorialBottleTimer=0;
    /// <summary>
    /// Bottle contents, looked up by their Index field.
    /// </summary>
    public List<DriftingBottleData> DriftingBottleDatas=new List<DriftingBottleData>();
    public void GenerateTutorialBottle()
    {
        // The timer is not reset on this path, so while the tutorial is off the check runs again
        // every frame once the interval has passed.
        if (!Mainframe.code.SettingManager.EnableTutorial)
        {
            return;
        }
        generateTutorialBottleTimer = 0.0f;
        // For example, TutorialIndex 2 with MaxTutorialIndex 5 spawns the bottle whose data has
        // Index 3. Once the last step is reached, no bottle spawns and the timer simply restarts.
        if (TutorialIndex<MaxTutorialIndex)
        {
            driftingBottle= Utility.Instantiate(DriftingBottle, null).GetComponent<DriftingBottle>();
            driftingBottle.Init(DriftingBottleDatas.Find(t=>t.Index==TutorialIndex+1));
        }
    }

    #endregion

    #region Discovered Locations

    /// <summary>
    /// 玩家发现
    /// </summary>
    /// <param name="locationName"></param>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_OnPlayerDiscoveredLocation(string locationName)
    {
        BrideBexLogger.Log(this, "RPC_LocationDiscoveredEvent: locationName " + locationName);
        if (!WorldScene.code)
        {
            return;
        }

        if (!Global.code)
        {
            return;
        }

        PlayerCharacter player = Global.code.Player;
        if (!player)
        {
            return;
        }

        player.DiscoveredLocations.AddIfNotContains(locationName);
        Global.code.UIMap.Refresh();
    }

    /// <summary>
    /// Runs on the state authority. It answers only when this peer is the server of a multiplayer
    /// game, the requester is not the host itself and the map is shared. The reply carries the host
    /// player's own discovered locations.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_ClientRequestSharedDiscoveredLocations(PlayerRef playerRef)
    {
        if (!Global.code)
        {
            return;
        }

        if (Mainframe.code.GlobalNetworkingHelper.IsInSinglePlayerGameSession)
        {
            return;
        }

        if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            return;
        }

        if (playerRef == Runner.LocalPlayer)
        {
            return;
        }

        if (!Mainframe.code.WorldManager.IsMapShared)
        {
            return;
        }
        BrideBexLogger.Log(this, "RPC_ClientRequestSharedDiscoveredLocations");

        string[] playerDiscoveredLocations = Global.code.Player.DiscoveredLocations.ToArray();
        RPC_ClientLoadDiscoveredLocations(playerDiscoveredLocations, playerRef);
    }

    /// <summary>
    /// Called from Master Client
    /// </summary>
    /// <param name="discoveredLocationArray"></param>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ClientLoadDiscoveredLocations(string[] discoveredLocationArray, PlayerRef playerRef)
    {
        if (!Global.code)
        {
            return;
        }

        if (Mainframe.code.GlobalNetworkingHelper.IsInSinglePlayerGameSession)
        {
            return;
        }

        if (!Mainframe.code.GlobalNetworkingHelper.IsClientAndInGameSession)
        {
            return;
        }

        if (playerRef != Runner.LocalPlayer)
        {
            return;
        }

        BrideBexLogger.Log(this, "LoadDiscoveredLocationsFromServer_RPC(" + discoveredLocationArray + ")");

        Global.code.PlayerSaveDataManager.ApplyDiscoveredLocations(discoveredLocationArray);
    }

    #endregion

    #region Radio System

    /// <summary>
    /// Each peer stores the radio message along with the day it was received.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_RadioSystemAddRadioMessageEvent(string RadioMessageName, int ReceivedDay)
    {
        Mainframe.code.RadioSystem.AddSyncedRadioMessage(RadioMessageName, ReceivedDay);
    }

    #endregion

    #region World Setting

    /// <summary>
    /// Runs on the server and sends its current world setting profile, as a network struct, back to
    /// the requester.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_RequestWorldSettingFromClient(PlayerRef playerRef)
    {
        if (!Global.code)
        {
            return;
        }

        if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            return;
        }

        RPC_ClientLoadWorldSettingToClient(playerRef,
            new WorldSettingProfileNetworkStruct(Mainframe.code.WorldManager.CurrentWorldSettingProfile));
    }

    /// <summary>
    /// Only the requesting client applies the received profile to its own current world settings.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ClientLoadWorldSettingToClient(PlayerRef playerRef,
        WorldSettingProfileNetworkStruct worldSettingProfileNetworkStruct)
    {
        if (!Global.code)
        {
            return;
        }

        if (!Mainframe.code.GlobalNetworkingHelper.IsClientAndInGameSession)
        {
            return;
        }

        if (playerRef != Runner.LocalPlayer)
        {
            return;
        }

        Mainframe.code.WorldManager.CurrentWorldSettingProfile.ApplyProfile(worldSettingProfileNetworkStruct);
    }

    #endregion

    #region Research UI

    /// <summary>
    /// The player is stored first so the ResearchLevel setter can pass it to every research table.
    /// </summary>
    public void ChangeResearchLevel(int level, PlayerRef playerRef)
    {
        MekeLevelUpPref = playerRef;
        ResearchLevel = level;
    }

    #endregion

    #region Databank

    [Header("Databank相关")] public List<DataLayer> DataLayers = new List<DataLayer>();
    public List<DataInstance> DataInstances = new List<DataInstance>();

    private List<string> TranslateIntToString(List<int> intList)
    {
        List<string> stringList = new List<string>();
        for (int i = 0; i < intList.Count; i++)
        {
            stringList.Add(intList[i].ToString());
        }

        return stringList;
    }

    /// <summary>
    /// Int32.Parse throws on text that is not a number.
    /// </summary>
    private List<int> TranslateStringToInt(List<string> stringList)
    {
        List<int> intList = new List<int>();
        for (int i = 0; i < stringList.Count; i++)
        {
            intList.Add(Int32.Parse(stringList[i]));
        }

        return intList;
    }

    /// <summary>
    /// Adds each data instance once and shows a blue hint with its name only on the first add.
    /// </summary>
    public void AddDataInstances(DataInstance dataInstance)
    {
        if (!DataInstances.Contains(dataInstance))
        {
            DataInstances.Add(dataInstance);
            Global.code.uiCombat.AddHint(dataInstance.DisplayName, Color.blue);
        }
    }

    #endregion

    #region Disconnect

    /// <summary>
    /// Ask server to disconnect local client from the session
    /// </summary>
    /// <param name="playerRef"></param>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_ClientRequestServerToDisconnectMe(PlayerRef playerRef)
    {
        // Only the server of a game session disconnects the requesting player.
        if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            return;
        }

        Runner.Disconnect(playerRef);
    }

    /// <summary>
    /// Every peer shuts down its own runner. OnHostMigration uses it to end the game for everyone.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_Disconnect()
    {
        Runner.Shutdown(true, ShutdownReason.GameClosed);
    }

    /// <summary>
    /// Disconnect all clients, should only be called by the server itself
    /// </summary>
    public void DisconnectAllClients()
    {
        if (!Runner)
        {
            return;
        }

        foreach (PlayerRef playerRef in Runner.ActivePlayers)
        {
            if (playerRef == Runner.LocalPlayer)
            {
                continue;
            }

            Runner.Disconnect(playerRef);
        }
    }

    /// <summary>
    /// The server closes the session to new joiners and removes every client. Every peer removes
    /// its host-migration handler.
    /// </summary>
    private void OnDestroy()
    {
        if (Object && Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            Runner.SessionInfo.IsOpen = false;
            DisconnectAllClients();
        }

        Mainframe.code.NetworkRunnerCallbackManager.HostMigration -= OnHostMigration;
    }

    #endregion

    #region Data Layer

    /// <summary>
    /// Dummies that RPC_SpawnDummy spawned on the state authority, one per player, so a respawn or
    /// a departure can despawn the right one.
    /// </summary>
    private Dictionary<PlayerRef, NetworkObject> _spawnedCharacters = new();

    /// <summary>
    /// Runs on the state authority. Any dummy this player already has is despawned first, so each
    /// player keeps at most one.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_SpawnDummy(PlayerRef playerRef, bool isFemale)
    {
        // destroy existing before spawning again
        if (_spawnedCharacters.TryGetValue(playerRef, out var networkObject))
        {
            Runner.Despawn(networkObject);
            _spawnedCharacters.Remove(playerRef);
        }

        var player = WorldSpawnPlayer(playerRef, Runner, isFemale);

        if (player)
        {
            _spawnedCharacters.Add(playerRef, player);
        }
    }

    /// <summary>
    /// Subscribed in Spawned on the state authority. It despawns and forgets the leaving player's
    /// recorded dummy.
    /// </summary>
    public void OnPlayerLeft(NetworkRunner runner, PlayerRef player)
    {
        Debug.LogError("OnPlayerLeft 1111" + player.PlayerId);

        if (Object.HasStateAuthority)
        {
            if (_spawnedCharacters.TryGetValue(player, out var networkObject))
            {
                Debug.LogError("OnPlayerLeft 2222" + player.PlayerId);
                runner.Despawn(networkObject);
                _spawnedCharacters.Remove(player);
            }
        }
    }

    /// <summary>
    /// When joiner enters world scene, spawn a PlayerDummy.
    /// </summary>
    /// <param name="player"></param>
    public NetworkObject WorldSpawnPlayer(PlayerRef player, NetworkRunner runner, bool isFemale)
    {
        NetworkObject networkPlayerObject = null;

        if (isFemale)
        {
            networkPlayerObject = runner.Spawn(FemaleDummyPrefab, inputAuthority: player);
        }
        else
        {
            networkPlayerObject = runner.Spawn(MaleDummyPrefab, inputAuthority: player);
        }

        return networkPlayerObject;
    }

    /// <summary>
    /// Copies the item into a network struct and asks the state authority to spawn it.
    /// </summary>
    public void SpawnDiscardedItem(Item item, Vector3 pos)
    {
        ItemSaveDataNetworkStruct itemSaveDataNetworkStruct = new ItemSaveDataNetworkStruct(item);
        RPC_RequestSpawnDiscardedItem(itemSaveDataNetworkStruct, pos);
    }

    /// <summary>
    /// Runs on the state authority. The item data is stored on the spawned object, and the object
    /// joins AllDiscardedItems once.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_RequestSpawnDiscardedItem(ItemSaveDataNetworkStruct itemSaveDataNetworkStruct, Vector3 pos)
    {
        BrideBexLogger.Log(this, "RPC_RequestSpawnDiscardedItem: " +
                                 $"itemSaveDataNetworkStruct {itemSaveDataNetworkStruct} " +
                                 $"pos {pos}");
        var discardedItem = Runner.Spawn(pfDiscardedItem, pos, Quaternion.identity);
        discardedItem.ItemDataNetworkStruct = itemSaveDataNetworkStruct;
        AllDiscardedItems.AddIfNotContains(discardedItem);
    }

    /// <summary>
    /// Runs on the state authority. The first request for an ID removes it from both collections
    /// and despawns it, so any later request for that ID finds nothing and receives false. The
    /// requester is always answered.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_RequestTakeDiscardedItem(PlayerRef playerRef, NetworkId objectID)
    {
        bool IsCanTakeDiscardedItem = false;
        if (SpawnedDiscardedItems.TryGetValue(objectID, out DiscardedItem discardedItem))
        {
            AllDiscardedItems.Remove(discardedItem);
            SpawnedDiscardedItems.Remove(objectID);
            Runner.Despawn(discardedItem.Object);
            IsCanTakeDiscardedItem = true;
        }

        RPC_PickUpDiscardedItemResult(playerRef, objectID, IsCanTakeDiscardedItem);
    }

    /// <summary>
    /// Delivered only to the requester, who must have a pending entry for the object. On success a
    /// new item is built from the stored data and added to storage. The pending entry is then
    /// removed, except when the stored data is invalid, which returns before removal.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_PickUpDiscardedItemResult([RpcTarget] PlayerRef playerRef, NetworkId objectID, bool canPickUp)
    {
        BrideBexLogger.Log(this, "RPC_PickUpDiscardedItemResult: " +
                                 $"playerRef {playerRef} " +
                                 $"objectID {objectID} " +
                                 $"canPickUp {canPickUp}");
        if (!RequestGettingDiscardItemDict.TryGetValue(objectID, out var itemID))
        {
            return;
        }

        if (canPickUp)
        {
            if (itemID.IsInvalid)
            {
                return;
            }

            Item item = Item.GetNewItem(itemID);
            if (item)
            {
                Global.code.Player.playerStorage.AddItem(item);
            }
        }

        RequestGettingDiscardItemDict.Remove(objectID);
    }

    #endregion

    #region Server Password

    /// <summary>
    /// Delivered only to the named player. The reason is stored for the shutdown UI before the
    /// runner shuts down.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_DisconnectPlayer([RpcTarget] PlayerRef playerRef,
        RunnerShutdownExtraReason extraReason = RunnerShutdownExtraReason.None)
    {
        BrideBexLogger.Log(this, "RPC_DisconnectPlayer: " +
                                 $"playerRef {playerRef} " +
                                 $"extraReason {extraReason}");
        Mainframe.code.UIRunnerShutDown.ExtraReason = extraReason;
        Runner.Shutdown(true, ShutdownReason.DisconnectedByPluginLogic);
    }

    /// <summary>
    /// Runs on the server. The client's password is compared with the server password by plain
    /// string equality. A match does nothing; a mismatch sends that player a disconnect with the
    /// password-failure reason.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_ClientRequestCheckServerPassword(PlayerRef playerRef, string clientPassword)
    {
        if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            return;
        }

        BrideBexLogger.Log(this, "RPC_ClientRequestCheckServerPassword: " + $"playerRef {playerRef}");

        if (clientPassword == Mainframe.code.NetworkManager.ServerPassword)
        {
            return;
        }

        RPC_DisconnectPlayer(playerRef, RunnerShutdownExtraReason.ServerPasswordVerificationFailed);
        BrideBexLogger.Log(this, "Sent RPC_DisconnectPlayer: " + $"playerRef {playerRef}");
    }

    #endregion
}
