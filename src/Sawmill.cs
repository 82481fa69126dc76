/*
 * A networked sawmill turns a set number of wood planks into one finished plank while a powered
 * generator feeds it. AddWood asks the state authority by RPC to raise WoodCount up to
 * NeedWoodCount. The authority replies with RPC_ConsumeWood, so only the requesting client removes
 * a plank and may send again. On the authority, FixedUpdateNetwork adds up WorkingTime while
 * powered, and at NeedTime it empties the count and sets IsFinished. TakeWIPItem then claims the
 * result through a similar request and confirm pair. Change callbacks drive the visuals on every
 * peer, and GetSawmillData and LoadSawill copy the four networked values to and from a save
 * record.
 */
using Fusion;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Sawmill : NetworkBehaviour
{
    [Space(25)]
    public List<GameObject> Woods = new List<GameObject>();
    [SerializeField]
    Interaction interaction;
    [Networked(OnChanged = nameof(OnWoodCountChanged))]
    public int WoodCount { get; set; }
    public int NeedTime, NeedWoodCount;
    [Networked(OnChanged = nameof(OnIsWorkingChanged))]
    public bool IsWorking { get; set; }
    [Networked(OnChanged = nameof(OnIsFinishedChanged))]
    public bool IsFinished { get; set; }
    [Networked]
    public float WorkingTime { get; set; }
    public GameObject HLWoodModel;
    public AudioSource M_AudioSource;
    public Animation M_Animation;
    public Transform Saw;
    /// <summary>
    /// Per-peer, not networked: it blocks a second AddWood request until the authority's reply
    /// comes back.
    /// </summary>
    bool CanWoodRequest;

    public WireComponent M_WireComponent;

    private void Awake()
    {
        //wood amount visual
        for (int i = 0; i < Woods.Count; i++)
        {
            // Hides every wood visual; OnWoodCountChanged shows them again as planks arrive.
            Woods[i].SetActive(false);
        }
        //Electricity
        M_WireComponent = GetComponent<WireComponent>();

        HLWoodModel.SetActive(false);
    }

    public override void Spawned()
    {
        // Only the state authority writes the starting networked values.
        if (Object.HasStateAuthority)
        {
            IsWorking = false;
            WoodCount = 0;
            WorkingTime = 0;
            IsFinished = false;
        }

        CanWoodRequest = true;
    }

    public override void FixedUpdateNetwork()
    {
        // While the game is paused, the saw neither spins nor makes progress.
        if (Time.timeScale == 0) return;

        if (IsWorking)
        {
            // Runs on every peer from the networked IsWorking flag and turns 50 degrees around
            // local Z each tick, with no time scaling.
            Saw.transform.Rotate(new Vector3(0, 0, 50), Space.Self);
        }

        if (!Object.HasStateAuthority)
        {
            return;
        }

        if (IsWorking)
        {
            WorkingTime += Runner.DeltaTime;

            // For example, with NeedTime 30 the authority adds Runner.DeltaTime each tick until
            // the total reaches 30. On that tick the planks are used up and the finished item
            // appears.
            if (WorkingTime >= NeedTime)
            {
                IsWorking = false;
                WoodCount = 0;
                WorkingTime = 0;
                IsFinished = true;
            }
            // Losing power stops the work but keeps WorkingTime, so progress picks up where it
            // left off once power returns.
            if (!CheckPowerSource())
            {
                IsWorking = false;
            }
        }

        // Restarts a stopped job once power is back and the wood is full.
        if (CheckPowerSource() && WoodCount >= NeedWoodCount && !IsWorking)
        {
            IsWorking = true;
        }

    }

    public void SetTimeDone()
    {
        // The next authority tick with IsWorking true finishes the job.
        WorkingTime = NeedTime;
    }

    #region RPC
    public void AddWood()
    {
        // Local checks only; the authority checks capacity again in RPC_AddWood.
        if (!CanWoodRequest) return;

        if (IsWorking || IsFinished)
            return;
        // The local inventory must hold at least one WoodPlank; otherwise a red hint with the
        // plank's name is shown.
        if (Global.code.Player.GetItemAmountByID(RM.code.WoodPlank.ItemID) <= 0)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.WoodPlank.DisplayName, Color.red, -99, null);
            return;
        }

        CanWoodRequest = false;
        RPC_AddWood(Runner.LocalPlayer);
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority, Channel = RpcChannel.Reliable)]
    public void RPC_AddWood(PlayerRef playerRef)
    {
        // pass tells the requester whether the plank was accepted. The reply is sent even on
        // rejection, so the requester's CanWoodRequest is cleared either way.
        bool pass = false;
        if (WoodCount < NeedWoodCount)
        {
            WoodCount++;
            pass = true;

            ChaeakIfStartWorking();
        }

        RPC_ConsumeWood(playerRef, pass);
    }

    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All, Channel = RpcChannel.Reliable)]
    public void RPC_ConsumeWood(PlayerRef playerRef, bool pass)
    {
        // Every peer gets this RPC, but only the requesting player acts, and the plank is removed
        // only after the authority accepted it.
        if (playerRef == Runner.LocalPlayer)
        {
            if (pass)
            {
                PlayAudioAtPos.PlayClipAt(Global.code.Player.sndAddFireWood[Random.Range(0, Global.code.Player.sndAddFireWood.Length)],
                    transform.position, 1, 1, 5, 15, 2);
                Global.code.Player.ConsumeItem(RM.code.WoodPlank.ItemID, 1);
            }
            CanWoodRequest = true;
        }
    }

    public void TakeWIPItem()
    {
        RPC_TakeItem(Runner.LocalPlayer, false);
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority, Channel = RpcChannel.Reliable)]
    public void RPC_TakeItem(PlayerRef playerRef, bool eat)
    {
        bool pass = false;
        // Clearing IsFinished here means a second request arriving at the same time gets pass
        // false, so only one player receives the item.
        if (IsFinished)
        {
            IsFinished = false;
            pass = true;
        }

        RPC_ConfirmTakeItem(playerRef, pass, eat);
    }

    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All, Channel = RpcChannel.Reliable)]
    public void RPC_ConfirmTakeItem(PlayerRef playerRef, bool pass, bool eat)
    {
        if (pass)
        {
            if (playerRef == Runner.LocalPlayer)
            {
                // Makes a new copy of the HLWoodPlank prefab. With eat true it is used at once
                // instead of stored; TakeWIPItem always passes false.
                Transform _F = RM.code.ItemDictionary[RM.code.HLWoodPlank.ItemID].transform;
                _F = Utility.Instantiate(_F, null);
                if (!eat)
                {
                    // The inventory UI refreshes only when AddItem returns true, while the loot
                    // sound plays either way.
                    if (Global.code.Player.playerStorage.AddItem(_F, true))
                        Global.code.uiInventory.Refresh();
                    RM.code.PlayOneShot(RM.code.sndLootCorpse, Random.Range(0.9f, 1.1f));
                }
                else
                {
                    Global.code.Player.UseItem(_F.GetComponent<Item>(), false);
                    RM.code.PlayOneShot(Global.code.Player.sndEat, Random.Range(0.9f, 1.1f));
                }
            }
        }
    }
    #endregion

    void ChaeakIfStartWorking() {

        // Starts the job as soon as the last plank arrives while powered, without waiting for the
        // next tick.
        if (WoodCount >= NeedWoodCount && CheckPowerSource())
        {
            IsWorking = true;
        }
    }

    #region onChangeResponsed
    [UnityEngine.Scripting.Preserve]
    private static void OnWoodCountChanged(Changed<Sawmill> changed)
    {
        for (int i = 0; i < changed.Behaviour.Woods.Count; i++)
        {
            // Woods[i] is shown when i < WoodCount; for example, WoodCount 2 shows the first two
            // models.
            changed.Behaviour.Woods[i].SetActive(changed.Behaviour.WoodCount > i);
        }

        changed.Behaviour.interaction.RefreshDisplay();
    }
    [UnityEngine.Scripting.Preserve]
    private static void OnIsWorkingChanged(Changed<Sawmill> changed)
    {
        if (changed.Behaviour.IsWorking)
        {
            changed.Behaviour.M_AudioSource.Play();
            changed.Behaviour.M_Animation.Play();
        }
        else
        {
            changed.Behaviour.M_AudioSource.Stop();
            changed.Behaviour.M_Animation.Stop();
            // Puts the animated object back at a fixed local position when the work stops.
            changed.Behaviour.M_Animation.transform.localPosition = new Vector3(-0.00214f, 1.021f, -0.0808f);
        }
        if (changed.Behaviour.M_WireComponent)
        {
            // Copies the working state to the wire component when one exists.
            changed.Behaviour.M_WireComponent.IsWorking = changed.Behaviour.IsWorking;
        }
        changed.Behaviour.interaction.RefreshDisplay();
    }
    [UnityEngine.Scripting.Preserve]
    private static void OnIsFinishedChanged(Changed<Sawmill> changed)
    {
        if (changed.Behaviour.IsFinished)
        {
            changed.Behaviour.HLWoodModel.SetActive(true);
        }
        else
        {
            changed.Behaviour.HLWoodModel.SetActive(false);
        }
        changed.Behaviour.interaction.RefreshDisplay();
    }

    #endregion

    bool CheckPowerSource()
    {
        // Only the first wire connection counts: the sawmill is powered when that connection's
        // generator exists and isOn is true.
        if (M_WireComponent.connections.Count > 0 && M_WireComponent.connections[0].M_ElectricGenerator && M_WireComponent.connections[0].M_ElectricGenerator.isOn)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// A single reused instance, so each GetSawmillData call overwrites the values a caller got
    /// from an earlier call.
    /// </summary>
    SawmillData m_SawmillData = new SawmillData();
    public SawmillData GetSawmillData(int buildingID)
    {
        m_SawmillData.SetSawmillData(buildingID, this);
        return m_SawmillData;
    }

    public void LoadSawill(SawmillData sawmillData)
    {
        // These writes go through the networked setters, so the OnChanged callbacks update the
        // visuals.
        WoodCount = sawmillData.WoodCount;
        IsWorking = sawmillData.IsWorking;
        IsFinished = sawmillData.IsFinished;
        WorkingTime = sawmillData.WorkingTime;
    }
}

public class SawmillData
{

    public int BuildingID;
    public int WoodCount;
    public bool IsWorking;
    public bool IsFinished;
    public float WorkingTime;

    /// <summary>
    /// The parameter is named furnace but takes a Sawmill.
    /// </summary>
    public void SetSawmillData(int buildingID, Sawmill furnace)
    {
        BuildingID = buildingID;
        WoodCount = furnace.WoodCount;
        IsWorking = furnace.IsWorking;
        IsFinished = furnace.IsFinished;
        WorkingTime = furnace.WorkingTime;
    }
}
