/*
 * Handles a networked bed. It adds itself to the scene's bed list and lets the local player ask to
 * sleep when sleep is allowed and no enemy is within 30 units. That request goes out through a
 * global-data RPC. In single-player sessions a confirmation panel runs ConfirmSleep; otherwise it
 * runs at once, and QuitBed reverses it. The builder is a networked Guid that refreshes the
 * interaction display when it changes and is copied to and from BedData for saving.
 */
using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public partial class Bed : NetworkBehaviour
{
    /// <summary>
    /// Null when the interaction has no indicator or its indicator is not a DoorIndicator.
    /// </summary>
    private DoorIndicator _indicator =>
        interaction.InteractionIndicator != null
            ? interaction.InteractionIndicator as DoorIndicator
            : default;

    [SerializeField] private Interaction interaction;

    private int Hour;

    private BedData m_BedData = new BedData();

    [Networked(OnChanged = nameof(BuilderChanged))] [SerializeField]
    public Guid BuilderID { get; set; }

    [Tooltip("睡觉消耗的食物量")] public int FoodConsumtion;

    [Tooltip("睡觉消耗的饥渴度")] public float WaterConsumtion;

    public List<PlayerDummy> ReadyToSleepPeople = new List<PlayerDummy>();

    public UIConfirmation uiConfirmation;

    public override void Spawned()
    {
        if (!WorldScene.code.Beds.Contains(this)) WorldScene.code.Beds.Add(this);
        // Only the state-authority peer subscribes to time changes. OnDestroy unsubscribes without
        // this check, and removing an absent handler from a C# event does nothing.
        if (GlobalDataHelper.IsGlobalDataValid() && Object.HasStateAuthority)
            Mainframe.code.M_GlobalData.ChangeTime += OnTimeChanged;
    }

    private void OnDestroy()
    {
        if (WorldScene.code.Beds.Contains(this)) WorldScene.code.Beds.Remove(this);

        Mainframe.code.M_GlobalData.ChangeTime -= OnTimeChanged;
    }

    static void BuilderChanged(Changed<Bed> changed)
    {
        changed.Behaviour.interaction.RefreshDisplay();
    }

    private void OnTimeChanged()
    {
        interaction.RefreshDisplay();
    }

    public float GetSleepState()
    {
        if (GlobalDataHelper.IsGlobalDataValid())
            return Mainframe.code.M_GlobalData.SleepCoolingTime / (float)Mainframe.code.M_GlobalData.MaxSleepCoolingTime;
        return 0;
    }

    public void Interact()
    {
        // An open confirmation panel blocks a second sleep request.
        if (uiConfirmation)
            return;

        if (Mainframe.code.M_GlobalData.CanSleep && EnemyNotNearby() && !Global.code.Player.CurBed)
        {
            if (Mainframe.code.GlobalNetworkingHelper.IsInSinglePlayerGameSession)
            {
                uiConfirmation = Global.code.uiCombat.OpenConfirmationPenal(
                    Global.code.Player.MyBuildController.SureToSleep.GetLocalizedString(),
                    delegate { ConfirmSleep(); });
                return;
            }

            ConfirmSleep();
        }
    }

    public void ConfirmSleep()
    {
        Global.code.Player.CurBed = this;
        ChangeNumberOfSleep(Global.code.Player.playerDummy.Object.Id, true);
    }

    public void QuitBed()
    {
        Global.code.Player.CurBed = null;
        Debug.Log("OnDestroy 3333");
        ChangeNumberOfSleep(Global.code.Player.playerDummy.Object.Id, false);
    }

    public void ChangeNumberOfSleep(NetworkId networkId, bool add)
    {
        Mainframe.code.M_GlobalData.RPC_ChangeReadyToSleepCount(networkId, add);
    }

    private bool EnemyNotNearby()
    {
        // The first character within 30 units whose tag is not "D" shows a red hint and ends the
        // scan with false.
        foreach (Transform allCharacters in WorldScene.code.allCharacters.items)
            if (allCharacters && Vector3.Distance(transform.position, allCharacters.position) < 30 &&
                allCharacters.tag != "D")
            {
                Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.EnemyNearBy.GetLocalizedString(),
                    Color.red, -99);
                return false;
            }

        return true;
    }

    public BedData GetBedData(int _BuildingID)
    {
        // One BedData instance is reused, so every call overwrites the object returned by the
        // previous call.
        m_BedData.SetBuoyData(_BuildingID, this);
        return m_BedData;
    }

    public void LoadBed(BedData buoyData)
    {
        BuilderID = buoyData.BuilderID;
    }
}

public class BedData
{
    public int BuildingID;

    public Guid BuilderID;

    public void SetBuoyData(int _BuildingID, Bed bed)
    {
        BuildingID = _BuildingID;
        BuilderID = bed.BuilderID;
    }
}
