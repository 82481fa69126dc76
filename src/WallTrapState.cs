/*
 * Keeps a networked wall trap in sync through IsReady and Falling, which only the state authority
 * writes. TriggerTrap and AddFWood run on any peer and send RPCs to the authority, which either
 * springs the trap (IsReady false, Falling true) or rearms it. Fusion then runs the change
 * callbacks on every peer, which swap the wood model for a falling copy and refresh the prompt.
 * Rearming answers all peers with RPC_ConsumeWood, and only the requesting client spends the
 * plank.
 */
using System;
using UnityEngine;
using Fusion;

public sealed class WallTrapState : NetworkBehaviour
{
    [Networked(OnChanged = nameof(OnIsReadyChanged))]
    public bool IsReady { get; set; }
    [Networked(OnChanged = nameof(OnFallingChanged))]
    public bool Falling { get; set; }
    public GameObject WoodModel;
    public Transform FallWood;

    public Interaction M_Interaction;
    
    #region NetWork

    //经典Spawned回调，当网络对象被正式创建并设置必要信息后执行。
    public override void Spawned()
    {
        //StateAuthrity验证。即：如果Server/Host，则进入初始化值的步骤。
        if (Object.HasStateAuthority)
        {
            IsReady = true;
            Falling = false;

        }
    }

    #endregion
    public void TriggerTrap()
    {
        // Checks this peer's copy of IsReady, so a trap that has already sprung sends no RPC.
        if (IsReady)
        {
            RPC_TriggerTrap();
        }
        
    }
    [Rpc(sources:RpcSources.All,targets:RpcTargets.StateAuthority)]
    public void RPC_TriggerTrap()
    {
        IsReady = false;
        Falling = true;

    }

    public void AddFWood()
    {
        if (Global.code.Player.GetItemAmountByID(RM.code.WoodPlank.ItemID) > 0)
        {
            RPC_AddWood(Runner.LocalPlayer);
        }
        else
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.WoodPlank.DisplayName, Color.red, -99);
        }
    }
    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_AddWood(PlayerRef playerRef)
    {

        // Stays false when the trap was already ready, so the requesting player keeps the plank.
        bool pass = false;
        if (!IsReady)
        {
            IsReady = true;
            Falling = false;
            pass = true;
        }
        RPC_ConsumeWood(playerRef, pass);
    }

    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All)]
    public void RPC_ConsumeWood(PlayerRef playerRef, bool pass)
    {
        // Sent to all peers; only the requesting client, and only after a real rearm, plays the
        // sound and removes one plank.
        if (playerRef == Runner.LocalPlayer && pass)
        {
            PlayAudioAtPos.PlayClipAt(Global.code.Player.sndAddFireWood[UnityEngine.Random.Range(0, Global.code.Player.sndAddFireWood.Length)], transform.position, 1, 1, 5, 15, 2);
            Global.code.Player.ConsumeItem(RM.code.WoodPlank.ItemID, 1);

        }
    }

    #region ChangeDetection
    static void OnIsReadyChanged(Changed<WallTrapState> changed)
    {
        // Only showing is handled here; the model is hidden when Falling turns true.
        if (changed.Behaviour.IsReady)
        {
            changed.Behaviour.WoodModel.SetActive(true);
        }

        changed.Behaviour.M_Interaction.RefreshDisplay();
    }
    static void OnFallingChanged(Changed<WallTrapState> changed)
    {
        if (changed.Behaviour.Falling)
        {
            changed.Behaviour.WoodModel.SetActive(false);
            // The copy is placed at the hidden model's pose and made non-kinematic so its
            // Rigidbody drops under physics.
            Transform fallWood = Utility.Instantiate(changed.Behaviour.FallWood.transform, null);
            fallWood.gameObject.SetActive(true);
            fallWood.position = changed.Behaviour.WoodModel.transform.position;
            fallWood.rotation = changed.Behaviour.WoodModel.transform.rotation;
            fallWood.GetComponent<Rigidbody>().isKinematic = false;
        }

        changed.Behaviour.M_Interaction.RefreshDisplay();
    }

    #endregion
}
