/*
 * Networked seat that moves the local player onto a boat and back off. The state authority owns
 * the seat through PassengerID and LeftID, and the code uses -99 as the empty value. Seat and
 * AskForExitBoat ask the authority by RPC. The authority checks the seat and sends a targeted RPC
 * so the requesting player runs TakeSeat or ExitSeat on their own machine. The change callbacks
 * then attach or detach that player's dummy on every peer. After an exit the player can be handed
 * on to another boat, seat or helicopter. On the server, ResetSeat periodically frees a seat whose
 * passenger has no dummy left.
 */
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoatSeat : NetworkBehaviour
{
    public Interaction M_Interaction;
    /// <summary>
    /// Stays false until PassengerID first changes, and Update does nothing before then.
    /// </summary>
    private bool StartWorking = false;
    public Transform TPSlocator;
    [Networked(OnChanged = nameof(OnPassengerIDChanged))] public PlayerRef PassengerID { get; set; }
    [Networked(OnChanged = nameof(OnLeftIDChanged))] public PlayerRef LeftID { get; set; }

    Boat nextBoat;
    BoatSeat nextSeat;
    HelicopterController nextHelicopter;

    Transform tempDummyTrasform;
    Transform tempExitDummyTrasform;

    PlayerDummy tempDummy;
    public override void Spawned()
    {
        StartWorking = false;
        if (Object.HasStateAuthority)
        {
            PassengerID = (PlayerRef)(-99);
            LeftID = (PlayerRef)(-99);
        }
        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            // Polls every 3 seconds, starting after 1 second, but only on a server in a game
            // session.
            InvokeRepeating("ResetSeat", 1f, 3f);
        }
    }
    [UnityEngine.Scripting.Preserve]
    static void OnPassengerIDChanged(Changed<BoatSeat> changed)
    {
        changed.Behaviour.StartWorking = true;
        // Searches for the dummy whose PlayerRef matches the new passenger. If none matches, the
        // dummy is not moved.
        changed.Behaviour.tempDummyTrasform = WorldScene.code.allPlayerDummies.items.Find(t => t != null && t.GetComponent<PlayerDummy>().PlayerRef == changed.Behaviour.PassengerID);
        if (changed.Behaviour.tempDummyTrasform)
        {
            changed.Behaviour.tempDummy = changed.Behaviour.tempDummyTrasform.GetComponent<PlayerDummy>();
            changed.Behaviour.tempDummy.IsSeverControl = true;
            changed.Behaviour.tempDummyTrasform.SetParent(changed.Behaviour.TPSlocator.transform);
            // The NetworkTransform is disabled so the seat parent, not network sync, drives the
            // dummy's position. It is enabled again in OnLeftIDChanged.
            changed.Behaviour.tempDummyTrasform.GetComponent<NetworkTransform>().enabled = false;
            changed.Behaviour.tempDummyTrasform.localPosition = Vector3.zero;
            changed.Behaviour.tempDummyTrasform.localEulerAngles = Vector3.zero;
            changed.Behaviour.tempDummyTrasform.Find("Inside").localPosition = Vector3.zero;
            changed.Behaviour.tempDummyTrasform.Find("Inside").localEulerAngles = Vector3.zero;
        }
        if (changed.Behaviour.M_Interaction)
        {
            changed.Behaviour.M_Interaction.RefreshDisplay();
        }
    }
    [UnityEngine.Scripting.Preserve]
    static void OnLeftIDChanged(Changed<BoatSeat> changed)
    {
        changed.Behaviour.tempExitDummyTrasform = WorldScene.code.allPlayerDummies.items.Find(t => t != null && t.GetComponent<PlayerDummy>().PlayerRef == changed.Behaviour.LeftID);
        if (changed.Behaviour.tempExitDummyTrasform)
        {
            changed.Behaviour.tempDummy = changed.Behaviour.tempExitDummyTrasform.GetComponent<PlayerDummy>();
            changed.Behaviour.tempExitDummyTrasform.SetParent(null);
            changed.Behaviour.tempExitDummyTrasform.GetComponent<NetworkTransform>().enabled = true;
            changed.Behaviour.tempDummy.IsSeverControl = false;
        }
    }
    public void Seat()
    {
        RPC_IfDrive(Runner.LocalPlayer);
    }



    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_IfDrive(PlayerRef playerRef)
    {

        // Only an empty seat can be taken. A second request while the seat is occupied is ignored.
        if (PassengerID == (PlayerRef)(-99))
        {
            PassengerID = playerRef;
            LeftID = (PlayerRef)(-99);
            // The [RpcTarget] parameter sends this RPC to the requesting player only.
            RPC_Drive(playerRef);
        }
    }
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_Drive([RpcTarget] PlayerRef playerRef)
    {
        TakeSeat();
    }

    public void TakeSeat()
    {
        FPSRigidBodyWalker.code.climbing = false;
        FPSRigidBodyWalker.code.crouched = false;
        FPSPlayer.code.GetComponent<Collider>().enabled = false;
        FPSPlayer.code.transform.SetParent(transform);
        FPSPlayer.code.transform.localPosition = Vector3.zero;
        FPSPlayer.code.transform.forward = Vector3.zero;
        FPSPlayer.code.MouseLookComponent.transform.forward = transform.forward;
        FPSPlayer.code.MouseLookComponent.SetDirction();
        // The collider and CharacterController are turned off so the player is not pushed out
        // while parented to the seat.
        FPSPlayer.code.GetComponent<CharacterController>().enabled = false;
        Global.code.Player.seatObject = this;
        // Cancelling first means repeated calls leave only one pending disable, 0.1 seconds later.
        CancelInvoke("DisableFPSRigidBodyWalker");
        Invoke("DisableFPSRigidBodyWalker", 0.1f);
    }
    void DisableFPSRigidBodyWalker()
    {
        FPSPlayer.code.FPSWalkerComponent.enabled = false;
    }

    public void AskForExitBoat(Boat _nextBoat = null, BoatSeat _nextSeat = null, HelicopterController helicopterController = null)
    {
        // Asking to move to this same seat does nothing.
        if (_nextSeat == this)
        {
            return;
        }
        nextBoat = _nextBoat;
        nextSeat = _nextSeat;
        nextHelicopter = helicopterController;
        RPC_IfExit(Runner.LocalPlayer);
    }
    [Rpc(RpcSources.All, RpcTargets.StateAuthority, InvokeResim = true)]
    public void RPC_IfExit(PlayerRef playerRef)
    {
        // Only the current passenger can leave. LeftID is set before the seat is cleared, so
        // OnLeftIDChanged can find and detach their dummy.
        if (PassengerID == playerRef)
        {
            LeftID = playerRef;
            PassengerID = (PlayerRef)(-99);
            RPC_Exit(playerRef);
        }
    }
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_Exit([RpcTarget] PlayerRef playerRef)
    {
        ExitSeat();
    }
    public void ExitSeat(bool needSetParent = true)
    {
        FPSPlayer.code.GetComponent<Collider>().enabled = true;
        FPSPlayer.code.GetComponent<CharacterController>().enabled = true;
        // The player is placed at the seat only when no next vehicle is queued. Otherwise
        // positioning is left to that vehicle.
        if (!nextBoat && !nextSeat && !nextHelicopter)
        {
            FPSPlayer.code.transform.position = transform.position;
            FPSPlayer.code.transform.forward = transform.forward;
        }

        Global.code.Player.seatObject = null;
        FPSPlayer.code.FPSWalkerComponent.enabled = true;
        FPSPlayer.code.MouseLookComponent.ResetDirtion();
        FPSPlayer.code.transform.SetParent(null);
        CancelInvoke("MountedVehicle");
        // The next vehicle is requested 0.1 seconds after the player is unparented and their
        // controller is enabled again.
        Invoke("MountedVehicle", 0.1f);
    }
    void MountedVehicle()
    {
        // Each target is cleared after it is requested, so a later exit does not request it again.
        if (nextBoat)
        {
            nextBoat.RPC_RequestToTakeBoat(Runner.LocalPlayer);
            nextBoat = null;
        }
        if (nextSeat)
        {
            nextSeat.Seat();
            nextSeat = null;
        }
        if (nextHelicopter)
        {
            nextHelicopter.RequestToFlyHelicopter();
            nextHelicopter = null;
        }
    }
    public int ShowPassengerID;
    private void Update()
    {
        if (!Object)
        {
            return;
        }
        ShowPassengerID = (int)PassengerID;
        if(!StartWorking)
        {
            return;
        }
        if (PassengerID == Runner.LocalPlayer)
        {
            if (InputManager.Instance.InteractSecondaryPressed)
            {
                AskForExitBoat();
            }
            if (Global.code.Player.Stamina < Global.code.Player.Energy)
            {
                // While seated, stamina rises by 7 × StaminaRecoveryRate per second until it
                // reaches Energy. For example, at a rate of 1 it rises by 7 per second.
                Global.code.Player.Stamina += Time.deltaTime * 7f * Global.code.Player.StaminaRecoveryRate;
            }
        }
    }
    void ResetSeat()
    {
        if (!Object)
        {
            return;
        }
        // Stops if the network object is missing or no longer valid, because PassengerID cannot be
        // read then.
        if (!Object.IsValid)
        {
            return;
        }
        if (PassengerID != (PlayerRef)(-99))
        {
            if (WorldScene.code.allPlayerDummies.items.Find(t => t != null && t.GetComponent<PlayerDummy>().PlayerRef == PassengerID) == null)
            {
                PassengerID = (PlayerRef)(-99);
            }
        }
    }
    public void DestroySelf()
    {
        // Only the player seated here takes 40 damage and is ejected.
        if (Global.code.Player.seatObject && Global.code.Player.seatObject == this)
        {
            Global.code.Player.AddHealth(-40f, 1, FPSPlayer.code.transform.position, false, true, false);
            ExitSeat();
        }
    }
}
