/*
 * Networked door that opens on request and closes itself after ResetTiem seconds. OpenDoor asks
 * the state authority to set IsOpen. When the change arrives, each peer plays the open and
 * switch-on clips and schedules Reset. Reset plays the closing clips, and only the state authority
 * writes IsOpen back to false.
 */
using UnityEngine;
using UnityEngine.Scripting;
using Fusion;

public class ElectronicDoor : NetworkBehaviour
{
    public float ResetTiem;
    public Interaction M_Interaction;
    public Animation Switch;
    public Animation M_Animation;
    public string DoorOpenClip;
    public string DoorCloseClip;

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

       RPC_ChangeState(true);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_ChangeState(bool Value)
    {
        IsOpen = Value;
    }

    [Preserve]
    static void OnIsOpenChanged(Changed<ElectronicDoor> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();
        
        if (changed.Behaviour.IsOpen)
        {
            changed.Behaviour.M_Animation.Play(changed.Behaviour.DoorOpenClip);
            changed.Behaviour.Switch.Play("SwitchOn");
            changed.Behaviour.Invoke(nameof(Reset), changed.Behaviour.ResetTiem);
        }
    }
    
    void Reset()
    {
        Switch.Play("SwitchOff");
        M_Animation.Play(DoorCloseClip);
        
        // Only the state authority writes the networked flag; the resulting false change reaches
        // the peers and only refreshes the interaction display.
        if (Object.HasStateAuthority)
        {
            IsOpen = false;
        }
    }
}
