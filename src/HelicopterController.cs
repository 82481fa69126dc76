/*
 * Runs a networked helicopter. The peer with input authority reads the keys and mouse on every
 * physics step and applies torque and lift to the rigidbody. It then sends its pose as network
 * input, and the state authority copies that pose onto the transform. The state authority holds
 * the networked seat, engine and RPM state; entering and leaving go through request RPCs that move
 * input authority and then set up the player, cameras and UI on the driver's peer. Change
 * callbacks attach or detach player dummies at the locator, retune the rotor sound and play impact
 * clips, while two repeating timers on the state authority freeze a resting helicopter, burn fuel
 * and free a seat whose driver has gone.
 */
using Crest;
using Fusion;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class HelicopterController : NetworkBehaviour
{
    [Header("Fixed Variable")]
    public float ConsumeFuelAmount;

    public float Acceleration;
    public float TurnForce = 3f;
    /// <summary>
    /// Rotor targets chosen in InputProcess: ascentRPM while forward is held, desendRPM while back
    /// is held, idleRPM otherwise; the driver's local rpm eases toward the target and is used
    /// directly as the lift force along Rocker.up.
    /// </summary>
    public float idleRPM = 2000f;
    public float desendRPM = 1000f;
    public float ascentRPM = 4000f;
    /// <summary>
    /// Scale the raw mouse axes into pitch and roll torque in FixedUpdate.
    /// </summary>
    public float pitchForce = 1000f;
    public float rollForce = 1000f;

    public Tank M_Tank;
    public ChestStorage M_Storage;
    public Camera HelicopeterCamera;
    public NWH.DWP2.WaterObjects.WaterObject M_WaterObject;
    public AudioSource HelicopterSound;

    /// <summary>
    /// Seat anchor for the local player and for remote dummies; a childCount of zero is read as an
    /// empty seat by RPC_IfDrive and ResetHelicopter.
    /// </summary>
    public Transform locator;

    [Header("Effects")]
    public HeliRotorController MainRotorController;

    public HeliRotorController SubRotorController;
    public Transform LeftPedal;
    public Transform RightPedal;
    /// <summary>
    /// Pedal targets: the RL pair is used while the left key is held, the RR pair while the right
    /// key is held.
    /// </summary>
    public Vector3 RLLeftPedalAimPos, RLRightPedalAimPos, RRLeftPedalAimPos, RRRightPedalAimPos;
    /// <summary>
    /// Rest positions, captured in Spawned and used when neither turn key is held.
    /// </summary>
    private Vector3 LeftPedalOriPos, RightPedalOriPos;
    public Transform Rocker;
    /// <summary>
    /// Mouse units are multiplied by this to give degrees of rocker tilt; the return speed uses
    /// ResetRate times this value.
    /// </summary>
    public float RockerSensitivity;
    public float RockerResetRate;
    public AudioClip DestroyClip;
    public GameObject DestroyEffect;

    [HideInInspector]
    public Rigidbody Rigid;

    [HideInInspector] public BuildingPiece M_BuildingPiece;
    /// <summary>
    /// The follow-up boat, seat or helicopter that ExitHelicopter records for RPC_Exit to enter
    /// once this seat is released.
    /// </summary>
    private Boat nextBoat;
    private BoatSeat nextSeat;
    private Transform playerDummy;
    private PlayerDummy tempDummy;

    private InputManager inputManager;

    public List<AudioClip> sndImpact;

    /// <summary>
    /// Mirrors of the networked IDs, copied each FixedUpdate so they can be seen in the inspector.
    /// </summary>
    public int ShowID;
    public int ShowLeftID;

    [SerializeField]
    public Interaction interaction;

    /// <summary>
    /// A single instance, refilled and returned by GetHelicopterControllerData.
    /// </summary>
    private HelicopterControllerData M_HelicopterControllerData = new HelicopterControllerData();

    //网络部分

    [field: Header("Networked Properties")]
    [Networked(OnChanged = nameof(OnControllerIDChanged))] public PlayerRef ControllerID { get; set; }

    /// <summary>
    /// -99 is the "nobody" value for both IDs; LeftID names the player who last exited, and
    /// OnLeftIDChanged detaches that player's dummy.
    /// </summary>
    [Networked(OnChanged = nameof(OnLeftIDChanged))] public PlayerRef LeftID { get; set; }
    /// <summary>
    /// Smoothed by the state authority toward TargetRPM; in this class it drives only the sound
    /// pitch, while lift uses the driver's local rpm.
    /// </summary>
    [Networked(OnChanged = nameof(OnRPMChanged))] public float RPM { get; set; }
    [Networked(OnChanged = nameof(OnEngineOnChanged))] public bool EngineOn { get; set; }
    /// <summary>
    /// Flipped on every non-player collision so the change callback fires for each impact; CS also
    /// reads its current value when deciding to freeze the body.
    /// </summary>
    [Networked(OnChanged = nameof(OnIfCollisionChanged))] public bool IfCollision { get; set; }
    [Networked] public float Speed { get; set; }
    /// <summary>
    /// Set by the driver through RPC_ChangeTargetRPM and forced to 0 when the engine turns off.
    /// </summary>
    [Networked] public float TargetRPM { get; set; }

    private Transform tempDummyTrasform;
    private Transform tempExitDummyTrasform;
    private HelicopterController nextHelicopter;

    private NetworkPositionRotation positionRotation;

    private void Awake()
    {
        Rigid = GetComponent<Rigidbody>();
        M_BuildingPiece = GetComponent<BuildingPiece>();
        positionRotation = GetComponent<NetworkPositionRotation>();
    }

    private float mouseX = 0f;

    private float mouseY = 0f;
    private float turnGargeValue = 0f;

    /// <summary>
    /// Accumulated rocker tilt in degrees, forward/back and left/right, clamped and eased back to
    /// zero in InputProcess.
    /// </summary>
    private float RockerFBAngleRotated = 0f;
    private float RockerLRAngleRotated = 0f;

    /// <summary>
    /// Every peer subscribes to the runner's input callback, but OnInput fills input only on the
    /// driver's peer.
    /// </summary>
    public override void Spawned()
    {
        Mainframe.code.NetworkRunnerCallbackManager.Input += OnInput;
        inputManager = InputManager.Instance;
        // Only the state authority sets the initial networked state and starts the timers: CS
        // every second and ResetHelicopter every two seconds, both after a one-second delay.
        if (Object.HasStateAuthority)
        {
            RPM = 0f;
            LeftID = -99;
            ControllerID = -99;
            EngineOn = false;
            InvokeRepeating("CS", 1f, 1f);
            InvokeRepeating("ResetHelicopter", 1f, 2f);
            Object.RemoveInputAuthority();
            positionRotation.InterpolationDataSource = InterpolationDataSources.Snapshots;
        }

        // Silent until the first RPM change sets the pitch.
        HelicopterSound.pitch = 0f;

        HelicopterSound.gameObject.SetActive(true);

        // Captured before any lerp in InputProcess moves the pedals.
        LeftPedalOriPos = LeftPedal.localPosition;
        RightPedalOriPos = RightPedal.localPosition;
    }

    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        // Removes the handler added in Spawned so the runner stops calling OnInput on a despawned
        // object.
        Mainframe.code.NetworkRunnerCallbackManager.Input -= OnInput;
    }

    /// <summary>
    /// Once a second on the state authority, makes an undriven helicopter kinematic when it is out
    /// of the water, IfCollision is set and its speed is at most 0.3. If the outer test fails it
    /// turns physics back on; a faster body that passes the test is left as it is.
    /// </summary>
    private void CS()
    {
        if (!Object)
        {
            return;
        }

        if (Object.HasStateAuthority)
        {
            if (ControllerID == -99 && !M_WaterObject.IsTouchingWater() && IfCollision)
            {
                if (Rigid)
                {
                    if (Rigid.velocity.magnitude <= 0.3f)
                    {
                        Rigid.isKinematic = true;
                    }
                }
            }
            else if (Rigid && Rigid.isKinematic)
            {
                Rigid.isKinematic = false;
            }
        }
        // Fuel burns per timer tick, so the amount used per second is ConsumeFuelAmount.
        if (M_Tank && EngineOn)
        {
            M_Tank.ConsumeFuel(ConsumeFuelAmount);
        }
    }

    public void FixedUpdate()
    {
        if (!Object)
        {
            return;
        }
        ShowID = ControllerID;
        ShowLeftID = LeftID;
        // Lerp by deltaTime moves a fraction of the gap each step: at 0.02 s, RPM 0 heading to
        // 4000 gains 80 in the first step. With no target the factor is 0.2 times smaller, so 2000
        // drops to 1992.
        if (Object.HasStateAuthority)
        {
            if (TargetRPM != 0)
            {
                RPM = Mathf.Lerp(RPM, TargetRPM, Time.deltaTime);
            }
            else
            {
                RPM = Mathf.Lerp(RPM, 0, Time.deltaTime * 0.2f);
            }
            if (Rigid)
            {
                Speed = Rigid.velocity.magnitude;
            }
        }
        // The driver flies with the local rpm and targetRpm, so lift responds at once without
        // waiting for the RPC round trip to update the networked TargetRPM.
        if (Object.HasInputAuthority && Rigid)
        {
            if (targetRpm != 0)
            {
                rpm = Mathf.Lerp(rpm, targetRpm, Time.deltaTime);
            }
            else
            {
                rpm = Mathf.Lerp(rpm, 0, Time.deltaTime * 0.2f);
            }
            if (M_Tank)
            {
                // With an empty tank the out-of-fuel hint goes only to the local driver, the
                // engine is shut down, and the step ends before any force is applied.
                if (!M_Tank.HaveFuel(ConsumeFuelAmount))
                {
                    if (ControllerID == Runner.LocalPlayer)
                    {
                        Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.OutOfFuelHint.GetLocalizedString(), Color.red);
                    }
                    if (EngineOn)
                    {
                        RPC_SetEngineState(false);
                    }
                    return;
                }
                else
                {
                    // Holding forward restarts an engine that stopped while fuel remains.
                    if (inputManager.ForwardHold && M_Tank.HaveFuel(ConsumeFuelAmount) && !EngineOn)
                    {
                        RPC_SetEngineState(true);
                    }
                }
            }

            if (EngineOn)
            {
                InputProcess();

                // Mouse Y pitches about the right axis, negated mouse X rolls about the forward
                // axis, and the -1/0/1 turn value yaws about the up axis.
                Rigid.AddTorque(transform.right * pitchForce * mouseY);
                Rigid.AddTorque(transform.forward * rollForce * -mouseX);
                Rigid.AddTorque(transform.up * turnGargeValue * TurnForce);
                // Lift follows Rocker.up, so tilting the stick in InputProcess also tilts the
                // direction of thrust.
                Rigid.AddForce(Rocker.up * rpm);
            }
        }
    }

    public override void FixedUpdateNetwork()
    {
        if (!Object)
        {
            return;
        }

        // On the driver's peer, replicated pose sync is switched off (unless that peer is also the
        // state authority) so local physics moves the body. Every other peer turns sync on and
        // makes the body kinematic so it follows the replicated pose.
        if (ControllerID != -99)
        {
            if (Object.HasInputAuthority)
            {
                if (positionRotation && positionRotation.enabled && !Object.HasStateAuthority)
                {
                    positionRotation.enabled = false;
                }
                Rigid.isKinematic = false;
            }
            else
            {
                if (positionRotation && !positionRotation.enabled)
                {
                    positionRotation.enabled = true;
                }

                Rigid.isKinematic = true;
            }
        }
        else
        {
            // With no driver, sync is turned back on, and kinematic state is left to CS and the
            // exit RPC.
            if (positionRotation && !positionRotation.enabled)
            {
                positionRotation.enabled = true;
            }
        }

        // The state authority applies the driver's pose here each tick, and SinkDown runs after
        // it.
        if (GetInput<HelicopetorNetworkInput>(out var input))
        {
            ApplyInput(input);
        }
        SinkDown();
    }

    public void OnInput(NetworkRunner runner, NetworkInput input)
    {
        if (!Object)
        {
            return;
        }

        if (!Object.HasInputAuthority)
        {
            return;
        }

        // Only the peer whose player holds the seat supplies input.
        if (ControllerID != Runner.LocalPlayer)
        {
            return;
        }
        var networkInput = PrepareInput();
        input.Set(networkInput);
    }

    /// <summary>
    /// Sends only the pose; the state authority copies it as is and does not run the controls
    /// again.
    /// </summary>
    private HelicopetorNetworkInput PrepareInput()
    {
        return new HelicopetorNetworkInput()
        {
            Pos = transform.position,
            Rotation = transform.rotation
        };
    }

    private void ApplyInput(HelicopetorNetworkInput input)
    {
        if (Object.HasStateAuthority)
        {
            transform.position = input.Pos;
            transform.rotation = input.Rotation;
        }
    }

    public void RequestToFlyHelicopter()
    {
        RPC_IfDrive(Runner.LocalPlayer);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_IfDrive(PlayerRef playerRef)
    {
        // Accepted when the seat is free, or when it is claimed but the locator is empty. Without
        // a tank the engine starts at once; with one, ConsumeFuelAmount 6 needs more than 0.1
        // fuel.
        if (ControllerID == -99 || (ControllerID != -99 && locator.childCount == 0))
        {
            ControllerID = playerRef;
            LeftID = -99;
            Object.AssignInputAuthority(playerRef);
            if (M_Tank)
            {
                if (M_Tank.FuelAmount > ConsumeFuelAmount / 60)
                {
                    EngineOn = true;
                }
            }
            else
            {
                EngineOn = true;
            }
            // Sent to the accepted player's peer only, which then does the local seating.
            RPC_Drive(playerRef);
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_Drive([RpcTarget] PlayerRef playerRef)
    {
        transform.SetParent(null);
        if (Global.code.Player.weaponInHand)
        {
            PlayerWeapons.code.HolsterCurrentWeapon();
        }
        FPSRigidBodyWalker.code.climbing = false;
        FPSRigidBodyWalker.code.crouched = false;
        FPSPlayer.code.GetComponent<Collider>().enabled = false;

        FPSPlayer.code.transform.SetParent(locator);
        FPSPlayer.code.transform.localPosition = Vector3.zero;
        FPSPlayer.code.transform.localEulerAngles = Vector3.zero;
        FPSPlayer.code.MouseLookComponent.transform.forward = locator.forward;
        FPSPlayer.code.MouseLookComponent.SetDirction();
        FPSPlayer.code.GetComponent<CharacterController>().enabled = false;

        Global.code.Player.CurHelicopter = this;

        RPGCamera.code.cam.GetComponent<AudioListener>().enabled = false;
        RPGCamera.code.cam.enabled = false;
        HelicopeterCamera.gameObject.SetActive(true);
        OceanRenderer.Instance.ViewCamera = HelicopeterCamera;
        Global.code.uiCombat.ShowHelicoperPenal();

        // The walker is disabled a tenth of a second later; cancelling first keeps repeated
        // entries from stacking invokes.
        CancelInvoke("DisableFPSRigidBodyWalker");
        Invoke("DisableFPSRigidBodyWalker", 0.1f);
    }

    private void DisableFPSRigidBodyWalker()
    {
        FPSPlayer.code.FPSWalkerComponent.enabled = false;
    }

    /// <summary>
    /// Records where to go next before asking to leave; RPC_Exit runs on this same peer and uses
    /// these fields. A request naming this helicopter as the next one is ignored.
    /// </summary>
    public void ExitHelicopter(Boat _nextBoat = null, BoatSeat _nextSeat = null, HelicopterController helicopterController = null)
    {
        if (helicopterController == this)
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
        // Only the current driver can release the seat. Setting LeftID makes every peer detach
        // that player's dummy, and stopping the engine resets TargetRPM through its callback.
        if (ControllerID == playerRef)
        {
            ControllerID = -99;
            LeftID = playerRef;
            EngineOn = false;
            Object.RemoveInputAuthority();
            RPC_Exit(playerRef);
        }
        // Physics is restored whether or not the release was accepted.
        Rigid.isKinematic = false;
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_Exit([RpcTarget] PlayerRef playerRef)
    {
        FPSPlayer.code.GetComponent<Collider>().enabled = true;
        FPSPlayer.code.GetComponent<CharacterController>().enabled = true;
        Global.code.Player.CurHelicopter = null;
        if (!nextBoat && !nextSeat && !nextHelicopter)
        {
            FPSPlayer.code.transform.position = locator.position;
            FPSPlayer.code.transform.forward = locator.forward;
        }
        HelicopeterCamera.gameObject.SetActive(false);
        RPGCamera.code.cam.enabled = true;
        RPGCamera.code.cam.GetComponent<AudioListener>().enabled = true;
        OceanRenderer.Instance.ViewCamera = RPGCamera.code.cam;
        FPSPlayer.code.FPSWalkerComponent.enabled = true;
        FPSPlayer.code.MouseLookComponent.ResetDirtion();
        FPSPlayer.code.transform.SetParent(null);

        Global.code.uiCombat.HideHelicoperPenal();

        // Follow-up requests come last, after this helicopter's camera, controls and parenting
        // have been restored.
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

    private void InputProcess()
    {
        // Raw per-frame mouse deltas; zero means no movement, which starts the rocker's return to
        // centre.
        mouseX = UnityEngine.Input.GetAxis("Mouse X");
        mouseY = UnityEngine.Input.GetAxis("Mouse Y");


        // Left takes precedence when both turn keys are held.
        if (inputManager.LeftHold)
        {
            turnGargeValue = -1;
        }
        else if (inputManager.RightHold)
        {
            turnGargeValue = 1;
        }
        else
        {
            turnGargeValue = 0;
        }

        if (inputManager.ForwardHold)
        {
            // The RPC is sent only while the networked target differs, so a held key does not send
            // a new value every step once TargetRPM matches.
            if (TargetRPM != ascentRPM)
            {
                targetRpm = ascentRPM;
                RPC_ChangeTargetRPM(ascentRPM);
            }
        }
        else if (inputManager.BackHold)
        {
            if (TargetRPM != desendRPM)
            {
                targetRpm = desendRPM;
                RPC_ChangeTargetRPM(desendRPM);
            }
        }
        else
        {
            if (TargetRPM != idleRPM)
            {
                targetRpm = idleRPM;
                RPC_ChangeTargetRPM(idleRPM);
            }
        }

        //控制脚蹬和摇杆
        if (inputManager.LeftHold)
        {
            // A factor of 2 times deltaTime closes about 4% of the remaining distance per 0.02 s
            // step.
            LeftPedal.transform.localPosition = Vector3.Lerp(LeftPedal.transform.localPosition, RLLeftPedalAimPos, Time.deltaTime * 2f);
            RightPedal.transform.localPosition = Vector3.Lerp(RightPedal.transform.localPosition, RLRightPedalAimPos, Time.deltaTime * 2f);
        }
        else if (inputManager.RightHold)
        {
            LeftPedal.transform.localPosition = Vector3.Lerp(LeftPedal.transform.localPosition, RRLeftPedalAimPos, Time.deltaTime * 2f);
            RightPedal.transform.localPosition = Vector3.Lerp(RightPedal.transform.localPosition, RRRightPedalAimPos, Time.deltaTime * 2f);
        }
        else
        {
            LeftPedal.transform.localPosition = Vector3.Lerp(LeftPedal.transform.localPosition, LeftPedalOriPos, Time.deltaTime * 2f);
            RightPedal.transform.localPosition = Vector3.Lerp(RightPedal.transform.localPosition, RightPedalOriPos, Time.deltaTime * 2f);
        }

        if (Rocker)
        {
            // Tilt builds with mouse movement within -10 to 20 degrees forward/back and ±20
            // left/right. With no movement it returns at RockerResetRate times RockerSensitivity
            // degrees per second and snaps to 0 instead of passing it (rate 10, sensitivity 2,
            // step 0.02 s gives 0.4 degrees).
            if (mouseY != 0)
            {
                RockerFBAngleRotated += mouseY * RockerSensitivity;
                RockerFBAngleRotated = Mathf.Clamp(RockerFBAngleRotated, -10f, 20f);
            }
            else
            {
                if (RockerFBAngleRotated > 0f)
                {
                    RockerFBAngleRotated -= Time.deltaTime * RockerResetRate * RockerSensitivity;
                    if (RockerFBAngleRotated <= 0f)
                    {
                        RockerFBAngleRotated = 0f;
                    }
                }
                else
                {
                    RockerFBAngleRotated += Time.deltaTime * RockerResetRate * RockerSensitivity;
                    if (RockerFBAngleRotated >= 0f)
                    {
                        RockerFBAngleRotated = 0;
                    }
                }
            }
            if (mouseX != 0)
            {
                RockerLRAngleRotated += mouseX * RockerSensitivity;
                RockerLRAngleRotated = Mathf.Clamp(RockerLRAngleRotated, -20f, 20f);
            }
            else
            {
                if (RockerLRAngleRotated > 0f)
                {
                    RockerLRAngleRotated -= Time.deltaTime * RockerResetRate * RockerSensitivity;
                    if (RockerLRAngleRotated <= 0f)
                    {
                        RockerLRAngleRotated = 0f;
                    }
                }
                else
                {
                    RockerLRAngleRotated += Time.deltaTime * RockerResetRate * RockerSensitivity;
                    if (RockerLRAngleRotated >= 0f)
                    {
                        RockerLRAngleRotated = 0;
                    }
                }
            }
            // Keeps the rocker's current yaw and applies forward/back as X and the negated
            // left/right tilt as Z.
            Rocker.localRotation = Quaternion.Euler(RockerFBAngleRotated, Rocker.localRotation.eulerAngles.y, -RockerLRAngleRotated);
        }
    }

    /// <summary>
    /// The driver-local copies of rpm and its target, separate from the networked RPM and
    /// TargetRPM.
    /// </summary>
    private float rpm;

    private float targetRpm;

    /// <summary>
    /// Only the input authority can send these, so only the seated driver changes the engine state
    /// or target.
    /// </summary>
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_SetEngineState(bool value)
    {
        EngineOn = value;
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_ChangeTargetRPM(float value)
    {
        TargetRPM = value;
    }

    /// <summary>
    /// Every two seconds on the state authority: if the seat is claimed, the locator is empty and
    /// no player dummy has that PlayerRef, the seat is cleared and physics is restored.
    /// </summary>
    private void ResetHelicopter()
    {
        if (locator.childCount == 0 && ControllerID != -99)
        {
            playerDummy = WorldScene.code.allPlayerDummies.items.Find(t => t != null && t.GetComponent<PlayerDummy>().PlayerRef == ControllerID);
            if (!playerDummy)
            {
                ControllerID = -99;
                Object.RemoveInputAuthority();
                IfCollision = false;
                Rigid.isKinematic = false;
                EngineOn = false;
            }
        }
    }

    /// <summary>
    /// The state authority drops non-empty storage as a bag at the helicopter's position. The sound
    /// and effect play on each caller, and a local player flying this helicopter loses 50 health
    /// and is sent through ExitHelicopter.
    /// </summary>
    public void DestroySelf()
    {
        if (Object.HasStateAuthority && M_Storage && !M_Storage.Storage.IsEmpty() && GlobalDataHelper.IsGlobalDataValid() && GlobalDataHelper.IsGlobalDataValid())
        {
            Mainframe.code.M_GlobalData.RPC_GenerateDroppedBag(M_Storage.Storage.GetMinSizeItemsNetworkArray(), transform.position, false);
        }

        if (DestroyClip)
        {
            PlayAudioAtPos.PlayClipAt(DestroyClip, transform.position, 1f, 1f, 5f, 15f, 2f);
        }
        if (DestroyEffect)
        {
            DestroyEffect.SetActive(true);
        }
        if (Global.code.Player.CurHelicopter && Global.code.Player.CurHelicopter == this)
        {
            Global.code.Player.AddHealth(-50f, 1, FPSPlayer.code.transform.position, false);
            ExitHelicopter();
        }
    }

    private void SinkDown()
    {
    }

    /// <summary>
    /// Runs on each peer that sees the change. Clearing TargetRPM when the engine stops makes
    /// FixedUpdate use the slower decay branch on the state authority.
    /// </summary>
    private static void OnEngineOnChanged(Changed<HelicopterController> changed)
    {
        changed.Behaviour.MainRotorController.SetRotor(changed.Behaviour.EngineOn, changed.Behaviour);
        changed.Behaviour.SubRotorController.SetRotor(changed.Behaviour.EngineOn, changed.Behaviour);
        if (!changed.Behaviour.EngineOn)
        {
            changed.Behaviour.TargetRPM = 0;
        }
        if (changed.Behaviour.interaction)
        {
            changed.Behaviour.interaction.RefreshDisplay();
        }
    }

    /// <summary>
    /// Attaches the new driver's dummy to the locator. Its NetworkTransform is disabled so it rides
    /// with the helicopter, and both it and its "Inside" child are zeroed. When the ID becomes -99
    /// no dummy matches, and detaching is left to the LeftID change.
    /// </summary>
    private static void OnControllerIDChanged(Changed<HelicopterController> changed)
    {
        if (changed.Behaviour.interaction)
        {
            changed.Behaviour.interaction.RefreshDisplay();
        }

        changed.Behaviour.tempDummyTrasform = WorldScene.code.allPlayerDummies.items.Find(t => t != null && t.GetComponent<PlayerDummy>().PlayerRef == changed.Behaviour.ControllerID);
        if (changed.Behaviour.tempDummyTrasform)
        {
            changed.Behaviour.tempDummy = changed.Behaviour.tempDummyTrasform.GetComponent<PlayerDummy>();
            changed.Behaviour.tempDummy.IsSeverControl = true;
            changed.Behaviour.tempDummyTrasform.SetParent(changed.Behaviour.locator.transform);
            changed.Behaviour.tempDummyTrasform.GetComponent<NetworkTransform>().enabled = false;
            changed.Behaviour.tempDummyTrasform.localPosition = Vector3.zero;
            changed.Behaviour.tempDummyTrasform.localEulerAngles = Vector3.zero;
            changed.Behaviour.tempDummyTrasform.Find("Inside").localPosition = Vector3.zero;
            changed.Behaviour.tempDummyTrasform.Find("Inside").localEulerAngles = Vector3.zero;
        }
    }

    private static void OnLeftIDChanged(Changed<HelicopterController> changed)
    {
        // Reverses the attach: unparents the exiting player's dummy and turns its NetworkTransform
        // and the IsSeverControl flag back to normal.
        changed.Behaviour.tempExitDummyTrasform = WorldScene.code.allPlayerDummies.items.Find(t => t != null && t.GetComponent<PlayerDummy>().PlayerRef == changed.Behaviour.LeftID);
        if (changed.Behaviour.tempExitDummyTrasform)
        {
            changed.Behaviour.tempDummy = changed.Behaviour.tempExitDummyTrasform.GetComponent<PlayerDummy>();
            changed.Behaviour.tempExitDummyTrasform.SetParent(null);
            changed.Behaviour.tempExitDummyTrasform.GetComponent<NetworkTransform>().enabled = true;
            changed.Behaviour.tempDummy.IsSeverControl = false;
        }
    }

    private static void OnRPMChanged(Changed<HelicopterController> changed)
    {
        // Pitch maps (RPM - 500) / 1600 into 0 to 1.5: 500 or less is silent, idle at 2000 gives
        // 0.9375, and anything from 2900 up, ascent included, is capped at 1.5.
        changed.Behaviour.HelicopterSound.pitch = Mathf.Clamp((changed.Behaviour.RPM - 500) / 1600f, 0f, 1.5f);
    }

    private static void OnIfCollisionChanged(Changed<HelicopterController> changed)
    {
        // A random impact clip, with the third argument scaled by speed: at a speed of 10 the
        // value passed is 3.
        PlayAudioAtPos.PlayClipAt(
           changed.Behaviour.sndImpact[UnityEngine.Random.Range(0, changed.Behaviour.sndImpact.Count)],
           changed.Behaviour.transform.position, changed.Behaviour.Speed * 0.3f, 1f, 5f, 15f, 2f);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!Object)
        {
            return;
        }
        if (!Object.HasStateAuthority)
        {
            return;
        }
        // Player bodies don't count as impacts; everything else flips the flag, so its value
        // alternates with each hit.
        if (collision.collider.GetComponent<PlayerCharacter>())
        {
            return;
        }

        IfCollision = !IfCollision;
    }

    public HelicopterControllerData GetHelicopterControllerData(int _BuildingID)
    {
        // The same instance is passed to SetDoorData with the building id and this controller,
        // then returned on every call.
        M_HelicopterControllerData.SetDoorData(_BuildingID, this);
        return M_HelicopterControllerData;
    }

    public void LoadHelicopterControllerData(HelicopterControllerData helicopterControllerData)
    {
        // Fuel is restored before the pose and assumes a tank is assigned; storage is reloaded
        // only when the saved data says it has some.
        M_Tank.FuelAmount = helicopterControllerData.fuelAmount;
        transform.SetPositionAndRotation(helicopterControllerData.Pos, helicopterControllerData.Rotation);
        if (helicopterControllerData.HaveStorage)
        {
            M_Storage.LoadStorage(helicopterControllerData.StorageSaveData);
        }
    }
}
