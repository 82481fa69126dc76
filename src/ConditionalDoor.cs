/*
 * Networked door that opens only when an optional quest condition reports IsOK and the player
 * holds every item in NeedItems. OpenDoor runs on the interacting client and consumes one of each
 * needed item there. It then asks the state authority, through RPC_ChangeState, to set IsOpen. The
 * replicated change triggers OnIsOpenChanged on each peer, which refreshes the prompt and plays
 * the opening animation and sound.
 */
using UnityEngine;
using UnityEngine.Scripting;
using Fusion;
using System.Collections.Generic;

public class ConditionalDoor : NetworkBehaviour
{
    public QuestProgressCondition M_Precondition;
    public Interaction M_Interaction;
    public Animation M_Animation;
    public string ClipName;

    public AudioClip OpenDoorClip;

    [Networked(OnChanged = nameof(OnIsOpenChanged))]
    public bool IsOpen { get; set; }
    
    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            IsOpen = false;
        }
    }

    public void OpenDoor()
    {
        if(IsOpen)
            return;
        
        // An unassigned precondition is skipped; an assigned one that is not yet IsOK shows the
        // not-ready hint and stops.
        if (M_Precondition && !M_Precondition.IsOK)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DoorNotReadyHint.GetLocalizedString(), Color.red, -99);
            return;
        }
        
        if (CanOpen())
        {
            for (int Idx = 0; Idx < NeedItems.Count; Idx++)
            {
                Global.code.Player.ConsumeItem(NeedItems[Idx].ItemID, 1);
            }
            RPC_ChangeState(true);
        }
    }
    
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_ChangeState(bool Value)
    {
        IsOpen = Value;
    }
    
    [Preserve]
    static void OnIsOpenChanged(Changed<ConditionalDoor> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();
        
        if (changed.Behaviour.IsOpen)
        {
            changed.Behaviour.M_Animation.Play(changed.Behaviour.ClipName);
            PlayAudioAtPos.PlayClipAt(changed.Behaviour.OpenDoorClip, changed.Behaviour.transform.position,
                1f, Random.Range(0.8f, 1.2f), 5f, 30f, 2f);
        }
    }

    /// <summary>
    /// Checks only that each needed item is present, so an empty NeedItems list always allows
    /// opening.
    /// </summary>
    public bool CanOpen()
    {
        for (int Idx = 0; Idx < NeedItems.Count; Idx++)
        {
            if (!Global.code.Player.GetItemByID(NeedItems[Idx].ItemID))
            {
                return false;
            }
        }

        return true;
    }

    public List<Item> NeedItems = new List<Item>();
}
