/*
 * Runs a networked campfire whose replicated WoodCount drives both the visible wood models and
 * whether the fire is lit. On the state authority, CS ticks once per second and removes one piece
 * of wood after ConsumeFuelTime ticks of burning. A client adds wood in three steps: AddFireWood
 * checks the local inventory and locks further requests, RPC_AddWood lets the authority accept or
 * refuse, and RPC_ConsumeWood tells only the requesting client whether to take a plank and unlock.
 * Every change to WoodCount refreshes the interaction display and the models.
 * GetSimpleCampfireData and LoadSimpleCampfire save and restore the count.
 */
using UnityEngine;
using Fusion;
using System.Collections.Generic;

public class SimpleCampfire : NetworkBehaviour
{
    public int MaxWoodCount;

    /// <summary>
    /// CS runs once per second, so this is the number of seconds of active burning that one piece
    /// of wood lasts.
    /// </summary>
    [Tooltip("一根木材的消耗时间")]
    public int ConsumeFuelTime;

    public GameObject Fire;

    [SerializeField]
    private Interaction Interaction;

    /// <summary>
    /// Counts the seconds the fire has burned since the last wood was used up. Only the state
    /// authority advances it.
    /// </summary>
    [SerializeField]
    private int ConsumeFuelTimer = 0;
    /// <summary>
    /// Stays false from sending a request until the authority's reply reaches this client, so a
    /// player cannot send a second request that would spend a second plank.
    /// </summary>
    private bool CanWoodRequest;
    public List<GameObject> Woods = new List<GameObject>();

    /// <summary>
    /// OnWoodCountChanged runs whenever the replicated value changes, which keeps the models and
    /// fire in step on every peer.
    /// </summary>
    [Networked(OnChanged = nameof(OnWoodCountChanged)), UnityEngine.Scripting.Preserve]
    public int WoodCount { get; set; }

    private SimpleCampfireData m_SimpleCampfireData = new SimpleCampfireData();
    private void Awake()
    {
        // The fire stays off until Spawned applies the real WoodCount.
        Fire.SetActive(false);
        CanWoodRequest = true;
    }
    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            WoodCount = 0;
            // The tick starts after 1 second and repeats every second, only on the authority, so
            // fuel is counted once per session rather than once per peer.
            InvokeRepeating("CS", 1, 1);
        }

        // Runs on every peer, so the visuals match the replicated count at spawn and not only
        // after a later change.
        ChangeWoodModelsCount();
    }
    private void CS()
    {
        if (!HasStateAuthority)
            return;
        if (Fire.activeSelf)
        {
            ConsumeFuelTimer++;
        }

        // The threshold is checked even while the fire is out, but the timer only grows while it
        // burns. Example: with ConsumeFuelTime 60 and 3 wood, about 180 seconds of burning empty
        // the fire.
        if (ConsumeFuelTimer >= ConsumeFuelTime)
        {
            ConsumeFuelTimer = 0;
            WoodCount -= 1;
            // Clamps the count at zero, so the count never goes negative once the wood is gone.
            if (WoodCount < 0) WoodCount = 0;
        }
    }
    public void AddFireWood()
    {
        if (!CanWoodRequest)
            return;

        // Checked before anything is sent, so a player without planks gets a hint and no request
        // reaches the network.
        if (Global.code.Player.GetItemAmountByID(RM.code.WoodPlank.ItemID) <= 0)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.WoodPlank.DisplayName, Color.red, -99f);
            return;
        }
        CanWoodRequest = false;
        RPC_AddWood(Runner.LocalPlayer);
    }
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AddWood(PlayerRef playerRef)
    {
        // When the fire is full, pass stays false but a reply is still sent, so the requester
        // unlocks without using up a plank.
        bool pass = false;
        if (WoodCount < MaxWoodCount)
        {
            WoodCount++;
            pass = true;
        }
        // Sent from the authority to all peers, and each peer checks whether it made the request.
        RPC_ConsumeWood(playerRef, pass);
    }
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConsumeWood(PlayerRef playerRef, bool pass)
    {
        // Only the requesting player plays the sound, removes the plank and unlocks. The plank is
        // removed only after the authority has accepted the wood.
        if (playerRef == Runner.LocalPlayer)
        {
            if (pass)
            {
                PlayAudioAtPos.PlayClipAt(Global.code.Player.sndAddFireWood[Random.Range(0, Global.code.Player.sndAddFireWood.Length)], transform.position, 1, 1, 5, 15, 2);
                Global.code.Player.ConsumeItem(RM.code.WoodPlank.ItemID, 1);
            }
            CanWoodRequest = true;
        }
    }
    [UnityEngine.Scripting.Preserve]
    private static void OnWoodCountChanged(Changed<SimpleCampfire> changed)
    {
        changed.Behaviour.Interaction.RefreshDisplay();
        changed.Behaviour.ChangeWoodModelsCount();
    }
    private void ChangeWoodModelsCount()
    {
        for (int i = 0; i < Woods.Count; i++)
        {
            // Shows the first WoodCount models. Example: WoodCount 2 with 4 models turns on
            // indices 0 and 1 and hides 2 and 3.
            Woods[i].SetActive(WoodCount > i ? true : false);
        }
        // The fire is lit exactly while any wood remains. Because CS only counts while Fire is
        // active, this is what starts and stops fuel use.
        if (WoodCount > 0)
        {
            if (!Fire.activeSelf)
            {
                Fire.SetActive(true);
            }
        }
        else
        {
            if (Fire.activeSelf)
            {
                Fire.SetActive(false);
            }
        }
    }
    /// <summary>
    /// The same data instance is filled and returned on every call, so a caller that keeps it will
    /// see its contents change on the next call.
    /// </summary>
    public SimpleCampfireData GetSimpleCampfireData(int buildingID)
    {
        m_SimpleCampfireData.SetSimpleCampfireData(buildingID,this);
        return m_SimpleCampfireData;
    }
    public void LoadSimpleCampfire(SimpleCampfireData simpleCampfireData)
    {
        WoodCount = simpleCampfireData.WoodCount;
    }
}
/// <summary>
/// Holds the save data for one campfire: its building ID and its wood count.
/// </summary>
public class SimpleCampfireData
{
    public int BuildingID;
    public int WoodCount;
    public void SetSimpleCampfireData(int buildingID, SimpleCampfire simpleCampfire)
    {
        BuildingID = buildingID;
        WoodCount = simpleCampfire.WoodCount;
    }

}
