/*
 * Lets one player at a time row a boat with an oar over Fusion. ControllerId, held by the state
 * authority, names the rowing player, and -99 means nobody. Control asks the authority to set it,
 * and the change handler swaps the local player's camera, busy flag and tips on entering or
 * leaving. While in control, Update sends force and torque RPCs to all peers on each frame a
 * movement key is held. Every peer plays the oar animation and a throttled sound, but only the
 * authority applies the force to ForceObj.
 */
using Fusion;
using UnityEngine;

public class Oar : NetworkBehaviour
{
    public Rigidbody ForceObj;
    public Interaction interaction;
    public Camera OarCamera;
    public float Power;
    public float TorquePower;
    public Transform locator;
    public Animation OarAnim;
    public AudioClip[] sfxUseOar;
    float sfxTimer;

    [Networked(OnChanged = nameof(IsControllerIdChanged), Default = nameof(_ControllerId))]
    public PlayerRef ControllerId { get; set; }
    [SerializeField] PlayerRef _ControllerId;

    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            // The authority starts with nobody at the oar.
            ControllerId = (PlayerRef)(-99);
        }
    }

    public void Control(bool takeControl, PlayerRef playerRef)
    {
        // Taking control fails with a hint whenever anyone holds the oar, the local player
        // included; releasing passes false and skips this check.
        if (takeControl && ControllerId != (PlayerRef)(-99))
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.SomeoneOccupyingHint.GetLocalizedString(), Color.yellow, -99);
            return;
        }

        // The check uses this peer's copy of ControllerId, so if two players ask at nearly the
        // same time, the request the authority handles later overwrites the earlier one.
        RPC_LiftingSail(playerRef);
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority, Channel = RpcChannel.Reliable)]
    public void RPC_LiftingSail(PlayerRef playerRef)
    {
        ControllerId = playerRef;
    }

    void ChangeForce(Vector3 force)
    {
        RPC_ChangeForce(force);
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.All, Channel = RpcChannel.Reliable)]
    public void RPC_ChangeForce(Vector3 force)
    {
        if (!OarAnim.IsPlaying("OarAnimation"))
            OarAnim.Play("OarAnimation");
        PlaySoundEffect();
        if (Object.HasStateAuthority)
            ForceObj.AddForce(force);
    }

    void ChangeTorque(float force)
    {
        RPC_ChangeTorque(force);
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.All, Channel = RpcChannel.Reliable)]
    public void RPC_ChangeTorque(float Value)
    {
        if (!OarAnim.IsPlaying("OarAnimation"))
            OarAnim.Play("OarAnimation");
        PlaySoundEffect();
        if (Object.HasStateAuthority)
            ForceObj.AddTorque(Value * Vector3.up);
    }

    public void Update()
    {
        // Only the peer whose player is ControllerId reads input.
        if (Object && Object.IsValid && ControllerId == Runner.LocalPlayer)
        {
            // Forward wins over Back when both are held; the force lies in the horizontal plane of
            // the oar camera's view, scaled by Power.
            if (InputManager.Instance.ForwardHold)
            {
                ChangeForce(Vector3.ProjectOnPlane(OarCamera.transform.forward, Vector3.up) * Power * 1f);
            }
            else if (InputManager.Instance.BackHold)
            {
                ChangeForce(-Vector3.ProjectOnPlane(OarCamera.transform.forward, Vector3.up) * Power * 1f);
            }

            if (InputManager.Instance.LeftHold)
            {
                // Left gives negative torque about world up and Right gives positive; Left wins
                // when both are held.
                ChangeTorque(TorquePower * -1);
            }
            else if (InputManager.Instance.RightHold)
            {
                ChangeTorque(TorquePower * 1);
            }

            if (InputManager.Instance.InteractSecondaryPressed)
            {
                // Secondary interact releases the oar by setting the controller to -99.
                Control(false, (PlayerRef)(-99));
            }
        }

        // The timer counts down on every peer, including those not rowing.
        sfxTimer -= Time.deltaTime;
    }

    void PlaySoundEffect()
    {
        // Sound plays at most once per random 1.2 to 2.2 second interval: if a stroke at t=0 sets
        // the timer to 1.5, strokes until t=1.5 stay silent.
        if (sfxTimer < 0)
        {
            sfxTimer = Random.Range(1.2f, 2.2f);
            PlayAudioAtPos.PlayClipAt(sfxUseOar[Random.Range(0, sfxUseOar.Length)], transform.position, 1f, Random.Range(0.9f, 1.1f), 2f, 25f,2f);
        }
    }

    [UnityEngine.Scripting.Preserve]
    static void IsControllerIdChanged(Changed<Oar> changed)
    {
        if (changed.Behaviour.ControllerId == (PlayerRef)(-99))
        {
            // LoadOld reads the previous controller to learn whether the local player is the one
            // leaving, and LoadNew must restore the new value before anything else reads it.
            changed.LoadOld();
            bool wasLocalController = changed.Behaviour.ControllerId == changed.Behaviour.Runner.LocalPlayer;
            changed.LoadNew();
            if (wasLocalController)
            {
                // Control goes back to the player's camera, the audio listener and the ocean
                // renderer's view camera.
                Global.code.Player.IsBusy = false;
                FPSPlayer.code.FPSWalkerComponent.stopOnTheBuilding = true;
                changed.Behaviour.OarCamera.gameObject.SetActive(false);
                changed.Behaviour.OarCamera.GetComponent<SteeringWheelCamera>().ResetRotation();
                RPGCamera.code.cam.enabled = true;
                RPGCamera.code.cam.GetComponent<AudioListener>().enabled = true;
                Crest.OceanRenderer.Instance.ViewCamera = RPGCamera.code.cam;
                Global.code.uiCombat.HideVehicleTips();
            }
            changed.Behaviour.OarAnim.Stop();
        }
        else if (changed.Behaviour.ControllerId == changed.Behaviour.Runner.LocalPlayer)
        {
            // On entering, the oar camera takes over the view and the ocean renderer, the player
            // is marked busy, the interaction loses focus, boat tips show and any weapon in hand
            // is holstered.
            changed.Behaviour.OarCamera.gameObject.SetActive(true);
            RPGCamera.code.cam.GetComponent<AudioListener>().enabled = false;
            RPGCamera.code.cam.enabled = false;
            changed.Behaviour.OarCamera.gameObject.SetActive(true);
            Crest.OceanRenderer.Instance.ViewCamera = changed.Behaviour.OarCamera;
            Global.code.Player.IsBusy = true;
            changed.Behaviour.interaction.Unfocus();
            Global.code.uiCombat.ShowBoatTips(true);
            if (Global.code.Player.weaponInHand)
            {
                PlayerWeapons.code.HolsterCurrentWeapon();
            }
        }
        // Each peer refreshes the display on every controller change.
        changed.Behaviour.interaction.RefreshDisplay();
    }
}
