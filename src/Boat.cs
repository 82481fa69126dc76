/*
 * Runs a player-driven boat over Photon Fusion. The state authority owns the networked fields:
 * driver, move state, engine, booster and rest position. The driving client simulates the physics
 * locally and sends its pose and move/turn keys as input each tick, and the host copies that input
 * into the transform and the networked state. Boarding and leaving are request RPCs to the state
 * authority, which then sends a follow-up RPC to the player concerned, while OnChanged callbacks
 * play sounds and reparent player dummies on every peer. Two repeating timers on the host burn
 * fuel and release boats whose driver has gone, and an undriven boat is pulled back toward
 * StayPos.
 */
using System.Collections.Generic;
using Fusion;
using NWH.DWP2.WaterObjects;
using UnityEngine;

public sealed partial class Boat : NetworkBehaviour
{
	/// <summary>
	/// Value sent as Booster while boosting; 1 means no boost, and it also scales forward force,
	/// fuel use and engine pitch.
	/// </summary>
	public float BoosterValue = 1f;

	[Header("Parts")]
	public Transform FPSLocator;

	public Transform TPSlocator;

	public Sail M_Sail;

	public Tank M_Tank;

	public ChestStorage M_Storage;

	public Buoy M_Buoy;

	public GameObject HideAwakeEntity;

	[SerializeField]
	private Interaction interaction;

	[Header("Control")]
	public Transform engineForward;

	/// <summary>
	/// Fuel taken by each CS call, scaled by Booster, and also the minimum that HaveFuel must
	/// report before the engine may start or keep running.
	/// </summary>
	public float ConsumeFuelAmount;

	public float enginePower;

	public float rotatingForce;

	public float steeringForce;

	public float boosterRate;

	public float pitchBias;

	public bool ConsumeStrength;

	public bool ForwardSteeringOnly;

	/// <summary>
	/// Divisor of speed for the extra yaw torque, so it must be non-zero; for example, speed 5 with
	/// a value of 50 gives 0.1 × 100 = 10 units of torque.
	/// </summary>
	public float SelfTorqueRadio;

	[Header("Effects")]
	public AudioClip sndEngineStart;

	public AudioClip sndEngineStop;

	public AudioSource audEngineLoop;

	public AudioSource audEngineStart;

	public AudioSource audWaterImpact;

	public AudioSource audWaterImpactFast;

	public AudioSource audImpact;

	public AudioClip[] sndImpact;

	public ParticleSystem[] fxWakes;

	public AudioClip DestroyClip;

	public GameObject DestroyEffect;

	public Transform SteeringWheel;

	public int MaxSteeringWheelAngle;

	public float SteeringWheelRotateSpeed;

	public Transform Rocker;

	public AudioSource PedalAudio;

	[Networked(OnChanged = nameof(EngineOnChanged))]
	[field: Header("Networked Properties")]
	public bool EngineOn { get; set; }

	/// <summary>
	/// Throughout this class, (PlayerRef)(-99) is compared against as the "no driver" value.
	/// </summary>
	[Networked(OnChanged = nameof(OnControllerIDChanged))]
	public PlayerRef ControllerID { get; set; }

	/// <summary>
	/// The player who last left; a change hands that player's dummy back to its own
	/// NetworkTransform.
	/// </summary>
	[Networked(OnChanged = nameof(OnLeftIDChanged))]
	public PlayerRef LeftID { get; set; }

	[Networked(OnChanged = nameof(MoveStateChanged))]
	public int MoveState { get; set; }

	/// <summary>
	/// Only flips of this flag matter: each one triggers the impact sound on every peer.
	/// </summary>
	[Networked(OnChanged = nameof(OnIfCollisionChanged))]
	public bool IfCollision { get; set; }

	[Networked]
	public float Speed { get; set; }

	[Networked]
	public float Booster { get; set; }

	/// <summary>
	/// Rest position whose x and z the host pulls an undriven boat toward in LateUpdate.
	/// </summary>
	[Networked]
	public Vector3 StayPos { get; set; }

	private Quaternion rockerOri, steeringWheelOri;

	[HideInInspector]
	public Rigidbody Rigid;

	[HideInInspector]
	public BuildingPiece M_BuildingPiece;

	/// <summary>
	/// Local -1/0/1 turn and move states, set by AddTorque and AddForce and used only to animate
	/// the wheel, rocker and pedals.
	/// </summary>
	private int rotateState;

	private int moveState;

	private bool isSpeedUp;

	private bool breathFxState;

	private bool isPlayerDriving;

	private bool startControlPos;

	private float targetEnginePitch;

	private float targetPedalsPitch;

	private float breathFxStatetimer;

	private float tempTargetEnginePitch;

	private float rockerAngleRotated;

	private float steeringWheelAngleRotated;

	private Boat nextBoat;

	private BoatSeat nextSeat;

	private PlayerDummy tempDummy;

	private Transform playerDummy;

	private Transform myTransform;

	private WaterObject waterObject;

	private InputManager inputManager;

	private Transform tempDummyTrasform;

	private Transform tempExitDummyTrasform;

	private NetworkPositionRotation positionRotation;

	private HelicopterController nextHelicopter;

	public List<Transform> Pedals = new List<Transform>();

	public int ShowControllerID;

	public int ShowLeftID;

	/// <summary>
	/// Step per physics tick for returning the controls to centre: the rocker uses it whole, the
	/// wheel 3% of it. At 100 the rocker snaps back in one step and the wheel moves 3 degrees per
	/// step.
	/// </summary>
	public float ResetSpeed = 100f;

	/// <summary>
	/// One instance reused by every GetBoatData call.
	/// </summary>
	private BoatData m_BoatData = new BoatData();

	/// <summary>
	/// Caches components, records the rest rotations of the rocker and wheel, and fills defaults of
	/// 50 and 1 for an unset wheel angle and speed; HideAwakeEntity stays hidden until Spawned.
	/// </summary>
	private void Awake()
	{
		breathFxState = false;
		startControlPos = false;
		Rigid = GetComponent<Rigidbody>();
		inputManager = InputManager.Instance;
		myTransform = GetComponent<Transform>();
		waterObject = GetComponent<WaterObject>();
		positionRotation = GetComponent<NetworkPositionRotation>();
		if (Rocker)
		{
			rockerOri = Rocker.localRotation;
		}
		if (SteeringWheel)
		{
			steeringWheelOri = SteeringWheel.localRotation;
		}
		if (MaxSteeringWheelAngle == 0)
		{
			MaxSteeringWheelAngle = 50;
		}
		if (SteeringWheelRotateSpeed == 0f)
		{
			SteeringWheelRotateSpeed = 1f;
		}
		if (HideAwakeEntity)
		{
			HideAwakeEntity.SetActive(false);
		}
	}

	public override void Spawned()
	{
		// Every boat subscribes, so OnInput filters for the one boat the local player drives.
		Mainframe.code.NetworkRunnerCallbackManager.Input += OnInput;
		// The host sets up networked state, starts ResetBoat every 2 s and CS every 1 s, and
		// clears input authority so no one drives.
		if (Object.HasStateAuthority)
		{
			MoveState = 0;
			ControllerID = (PlayerRef)(-99);
			LeftID = (PlayerRef)(-99);
			Booster = 1f;
			StayPos = transform.position;
			positionRotation.InterpolationDataSource = InterpolationDataSources.Predicted;
			InvokeRepeating("ResetBoat", 1f, 2f);
			InvokeRepeating("CS", 1f, 1f);
			Object.RemoveInputAuthority();
		}
		rotateState = 0;
		startControlPos = true;
		targetEnginePitch = 1f;
		rockerAngleRotated = 0f;
		tempTargetEnginePitch = 1f;
		steeringWheelAngleRotated = 0f;
		// Guarded so a boat is listed once; OnDestroy removes it.
		if (!Global.code.AllBoat.Contains(this))
		{
			Global.code.AllBoat.Add(this);
		}
		if (HideAwakeEntity)
		{
			HideAwakeEntity.SetActive(true);
		}
		if (TryGetComponent<BuildingPiece>(out var buildingPiece))
		{
			M_BuildingPiece = buildingPiece;
			buildingPiece.EnemyCannotTarget = true;
		}
	}

	public override void Despawned(NetworkRunner runner, bool hasState)
	{
		// Matches the subscription made in Spawned.
		Mainframe.code.NetworkRunnerCallbackManager.Input -= OnInput;
	}

	private void OnDestroy()
	{
		if (Global.code.AllBoat.Contains(this))
		{
			Global.code.AllBoat.Remove(this);
		}
	}

	/// <summary>
	/// Burns fuel once per second only for motor boats (no sail) with a tank that are moving; for
	/// example, 0.2 × a Booster of 1.5 takes 0.3 per call.
	/// </summary>
	private void CS()
	{
		if (!Object)
		{
			return;
		}
		if (!M_Sail && M_Tank && MoveState != 0)
		{
			M_Tank.ConsumeFuel(ConsumeFuelAmount * Booster);
		}
	}

	private void FixedUpdate()
	{
		if (!Object)
		{
			return;
		}
		ShowControllerID = ControllerID.PlayerId;
		ShowLeftID = LeftID.PlayerId;
		// Physics forces and control animation run only on the client that has input authority
		// while it is driving.
		if (!isPlayerDriving || !Object.HasInputAuthority)
		{
			return;
		}
		if (!M_Sail)
		{
			// When out of fuel, only the driver sees the hint; the engine is shut down through the
			// host, and the rest of the tick, steering included, is skipped.
			if (M_Tank && !M_Tank.HaveFuel(ConsumeFuelAmount))
			{
				if (ControllerID == Runner.LocalPlayer)
				{
					Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.OutOfFuelHint.GetLocalizedString(), Color.red, -99f, null);
				}
				RPC_ShutDown();
				return;
			}
			if (InputManager.Instance.ForwardHold)
			{
				AddForce(1);
			}
			else if (InputManager.Instance.BackHold)
			{
				AddForce(-1);
			}
			else
			{
				AddForce(0);
			}
		}
		if (InputManager.Instance.LeftHold)
		{
			AddTorque(-1);
		}
		else if (InputManager.Instance.RightHold)
		{
			AddTorque(1);
		}
		else
		{
			AddTorque(0);
		}
		// Moving forward adds yaw torque proportional to speed, on top of the steering input.
		if (moveState == 1)
		{
			float selfTorque = Rigid.velocity.magnitude / SelfTorqueRadio;
			Rigid.AddTorque(selfTorque * engineForward.up * 100f);
		}
		// Boost starts only with stamina above 10 and no sail, then lasts while the key is held,
		// draining 0.5 stamina per step when ConsumeStrength is set until stamina reaches 0.
		if (InputManager.Instance.BoatBoostHold)
		{
			if (Global.code.Player.Stamina > 10f && !M_Sail)
			{
				isSpeedUp = true;
			}
		}
		else
		{
			isSpeedUp = false;
		}
		if (isSpeedUp)
		{
			if (ConsumeStrength)
			{
				Global.code.Player.Stamina -= 0.5f;
				if (Global.code.Player.Stamina <= 0f)
				{
					isSpeedUp = false;
				}
			}
			// An RPC is sent only when the value differs, not on every step.
			if (Booster != BoosterValue)
			{
				RPC_ChangeBoosterValue(BoosterValue);
			}
		}
		else
		{
			if (Global.code.Player.Stamina < Global.code.Player.Energy && !InputManager.Instance.BoatBoostHold)
			{
				Global.code.Player.Stamina += 1f * Global.code.Player.StaminaRecoveryRate;
			}
			if (Booster != 1f)
			{
				RPC_ChangeBoosterValue(1f);
			}
		}
		// The breath sound plays once when stamina drops under 10; the timer adds 0.01 per step
		// and re-arms after passing 1.5, which is about 150 steps.
		if (Global.code.Player.Stamina < 10f && !breathFxState)
		{
			RM.code.PlayOneShot(Global.code.Player.sndCatchBreath[Global.code.Player.IsFemale ? 1 : 0], 1f);
			breathFxState = true;
			breathFxStatetimer = 0f;
		}
		if (breathFxState)
		{
			breathFxStatetimer += 0.01f;
			if (breathFxStatetimer > 1.5f)
			{
				breathFxStatetimer = 0f;
				breathFxState = false;
			}
		}
		// The rocker tilts 1 degree per step in the move direction, clamped to ±50, and when idle
		// returns by ResetSpeed, clamped at 0 so it does not overshoot.
		if (Rocker)
		{
			if (moveState != 0)
			{
				rockerAngleRotated += moveState;
				rockerAngleRotated = Mathf.Clamp(rockerAngleRotated, -50f, 50f);
			}
			else if (rockerAngleRotated > 0f)
			{
				rockerAngleRotated -= ResetSpeed;
				if (rockerAngleRotated <= 0f)
				{
					rockerAngleRotated = 0f;
				}
			}
			else
			{
				rockerAngleRotated += ResetSpeed;
				if (rockerAngleRotated >= 0f)
				{
					rockerAngleRotated = 0f;
				}
			}
			Rocker.localRotation = Quaternion.Euler(rockerAngleRotated, Rocker.localRotation.eulerAngles.y, Rocker.localRotation.eulerAngles.z);
		}
		if (Pedals.Count > 0)
		{
			for (int i = 0; i < Pedals.Count; i++)
			{
				// Pedals turn 375 degrees per step while boosted and -350 otherwise, signed by
				// moveState; when idle they stay still.
				if (Booster > 1f)
				{
					Pedals[i].RotateAround(Pedals[i].position, Pedals[i].forward, 375 * moveState);
				}
				else
				{
					Pedals[i].RotateAround(Pedals[i].position, Pedals[i].forward, -350 * moveState);
				}
			}
			if (PedalAudio)
			{
				// A Lerp factor of 1 returns the target itself, so pitch is a new random value
				// between 0.7×Booster and Booster each step.
				PedalAudio.pitch = Mathf.Lerp(PedalAudio.pitch, Random.Range(Booster * 0.7f, Booster), 1f);
			}
		}
		// Same centring scheme as the rocker, but with a configurable limit and speed, and the
		// return step is scaled by 0.03.
		if (SteeringWheel)
		{
			if (rotateState != 0)
			{
				steeringWheelAngleRotated += rotateState * SteeringWheelRotateSpeed;
				steeringWheelAngleRotated = Mathf.Clamp(steeringWheelAngleRotated, -MaxSteeringWheelAngle, MaxSteeringWheelAngle);
			}
			else if (steeringWheelAngleRotated > 0f)
			{
				steeringWheelAngleRotated -= ResetSpeed * 0.03f;
				if (steeringWheelAngleRotated <= 0f)
				{
					steeringWheelAngleRotated = 0f;
				}
			}
			else
			{
				steeringWheelAngleRotated += ResetSpeed * 0.03f;
				if (steeringWheelAngleRotated >= 0f)
				{
					steeringWheelAngleRotated = 0f;
				}
			}
			SteeringWheel.localRotation = Quaternion.Euler(SteeringWheel.localRotation.eulerAngles.x, SteeringWheel.localRotation.eulerAngles.y, steeringWheelAngleRotated);
		}
	}

	public override void FixedUpdateNetwork()
	{
		if (!Object)
		{
			return;
		}
		// A driving client that is not the host turns off NetworkPositionRotation so its local
		// physics pose is not overwritten; every other peer keeps it enabled.
		if (Object.HasInputAuthority)
		{
			if (positionRotation && positionRotation.enabled && !Object.HasStateAuthority)
			{
				positionRotation.enabled = false;
			}
		}
		else if (positionRotation && !positionRotation.enabled)
		{
			positionRotation.enabled = true;
		}
		// On the host the body simulates when no one drives or when the host drives, and goes
		// kinematic when a remote player drives, because their input supplies the pose. On clients
		// only the driver simulates.
		if (Object.HasStateAuthority)
		{
			if (ControllerID == (PlayerRef)(-99))
			{
				if (Rigid.isKinematic)
				{
					Rigid.isKinematic = false;
				}
			}
			else if (Object.HasInputAuthority)
			{
				if (Rigid.isKinematic)
				{
					Rigid.isKinematic = false;
				}
			}
			else if (!Rigid.isKinematic)
			{
				Rigid.isKinematic = true;
			}
		}
		else if (Object.HasInputAuthority)
		{
			if (Rigid.isKinematic)
			{
				Rigid.isKinematic = false;
			}
		}
		else if (!Rigid.isKinematic)
		{
			Rigid.isKinematic = true;
		}
		// The host applies the driver's input each tick, which moves the boat to the pose the
		// driver sent.
		if (Object.HasStateAuthority && GetInput<BoatNetworkInput>(out var networkInput))
		{
			ApplyInput(networkInput);
		}
		if (Object.HasStateAuthority)
		{
			Speed = Rigid.velocity.magnitude;
		}
		// While a GUI is open the wake, water and engine effects are not updated.
		if (Global.code.OnGUI)
		{
			return;
		}
		foreach (ParticleSystem wake in fxWakes)
		{
			ParticleSystem.EmissionModule emission = wake.emission;
			emission.rateOverTimeMultiplier = Speed;
		}
		// For example, a speed of 2 gives full volume, 1.0.
		audWaterImpact.volume = Speed * 0.5f;
		if (audWaterImpactFast)
		{
			audWaterImpactFast.volume = Speed * 0.1f;
		}
		// The base pitch from MoveStateChanged is scaled by Booster; the engine loop eases toward
		// it only while the engine runs.
		targetEnginePitch = tempTargetEnginePitch * Booster;
		if (EngineOn)
		{
			audEngineLoop.pitch = Mathf.Lerp(audEngineLoop.pitch, targetEnginePitch, Time.deltaTime);
		}
	}

	private void LateUpdate()
	{
		if (!Object)
		{
			return;
		}
		// Keeps the seated local player at the FPS seat origin every frame.
		if (FPSLocator.childCount > 0)
		{
			FPSLocator.GetChild(0).localPosition = Vector3.zero;
		}
		if (!Object.HasStateAuthority)
		{
			return;
		}
		// While undriven and not recently pushed, the host eases the boat toward StayPos on x and
		// z at 7×deltaTime, leaving y to the water.
		if (ControllerID == (PlayerRef)(-99) && startControlPos)
		{
			transform.position = Vector3.Lerp(transform.position, new Vector3(StayPos.x, transform.position.y, StayPos.z), Time.deltaTime * 7f);
		}
	}

	public void OnInput(NetworkRunner runner, NetworkInput input)
	{
		// Only the local driver holding input authority writes input; other boats' subscriptions
		// return here.
		if (!Object || !Object.HasInputAuthority || ControllerID != Runner.LocalPlayer)
		{
			return;
		}
		BoatNetworkInput networkInput = PrepareInput();
		input.Set(networkInput);
	}

	/// <summary>
	/// The pose comes from the driver's own simulation, so the driver's client decides where the
	/// boat is.
	/// </summary>
	private BoatNetworkInput PrepareInput()
	{
		BoatNetworkInput networkInput = default(BoatNetworkInput);
		if (InputManager.Instance.ForwardHold)
		{
			networkInput.MoveState = 1;
		}
		else if (InputManager.Instance.BackHold)
		{
			networkInput.MoveState = -1;
		}
		else
		{
			networkInput.MoveState = 0;
		}
		if (InputManager.Instance.LeftHold)
		{
			networkInput.RotateState = -1;
		}
		else if (InputManager.Instance.RightHold)
		{
			networkInput.RotateState = 1;
		}
		else
		{
			networkInput.RotateState = 0;
		}
		networkInput.Pos = transform.position;
		networkInput.Rotation = transform.rotation;
		return networkInput;
	}

	/// <summary>
	/// Copies the driver's pose and move state. Any move or turn input starts the engine if the
	/// tank has fuel, or always when there is no tank. The turn state itself is not stored.
	/// </summary>
	private void ApplyInput(BoatNetworkInput boatNetworkInput)
	{
		transform.position = boatNetworkInput.Pos;
		transform.rotation = boatNetworkInput.Rotation;
		MoveState = boatNetworkInput.MoveState;
		if (MoveState != 0 && !EngineOn)
		{
			if (M_Tank)
			{
				EngineOn = M_Tank.HaveFuel(ConsumeFuelAmount);
			}
			else
			{
				EngineOn = true;
			}
		}
		if (boatNetworkInput.RotateState != 0 && !EngineOn)
		{
			if (M_Tank)
			{
				EngineOn = M_Tank.HaveFuel(ConsumeFuelAmount);
			}
			else
			{
				EngineOn = true;
			}
		}
	}

	/// <summary>
	/// Accepted when there is no driver, or when a driver is set but both seat locators are empty.
	/// The engine starts only if fuel is strictly above ConsumeFuelAmount, and the boarding itself
	/// then runs on the requesting player through RPC_TakeBoat.
	/// </summary>
	[Rpc(RpcSources.All, RpcTargets.StateAuthority, InvokeResim = true)]
	public void RPC_RequestToTakeBoat(PlayerRef playerRef)
	{
		if (ControllerID == (PlayerRef)(-99) || (ControllerID != (PlayerRef)(-99) && FPSLocator.childCount == 0 && TPSlocator.childCount == 0))
		{
			ControllerID = playerRef;
			LeftID = (PlayerRef)(-99);
			Object.AssignInputAuthority(playerRef);
			if (M_Tank)
			{
				EngineOn = M_Tank.FuelAmount > ConsumeFuelAmount;
			}
			else
			{
				EngineOn = true;
			}
			RPC_TakeBoat(playerRef);
		}
	}

	/// <summary>
	/// Runs on the boarding player: the boat is unparented, and the local player is parented to the
	/// FPS seat with its collider and CharacterController disabled.
	/// </summary>
	[Rpc(RpcSources.StateAuthority, RpcTargets.All, InvokeResim = true)]
	public void RPC_TakeBoat([RpcTarget] PlayerRef playerRef)
	{
		transform.SetParent(null);
		isPlayerDriving = true;
		FPSRigidBodyWalker.code.climbing = false;
		FPSRigidBodyWalker.code.crouched = false;
		FPSPlayer.code.GetComponent<Collider>().enabled = false;
		FPSPlayer.code.transform.SetParent(FPSLocator);
		FPSPlayer.code.transform.localPosition = Vector3.zero;
		FPSPlayer.code.transform.localEulerAngles = Vector3.zero;
		FPSPlayer.code.MouseLookComponent.transform.forward = FPSLocator.forward;
		FPSPlayer.code.MouseLookComponent.SetDirction();
		FPSPlayer.code.GetComponent<CharacterController>().enabled = false;
		Global.code.Player.drivingObject = this;
		if (M_Sail)
		{
			Global.code.uiCombat.ShowSailBoatTips(true);
		}
		else
		{
			Global.code.uiCombat.ShowNomalBoatTips();
		}
		// Cancelling first keeps repeated boardings from queuing two delayed walker shutdowns.
		CancelInvoke("DisableFPSRigidBodyWalker");
		Invoke("DisableFPSRigidBodyWalker", 0.1f);
	}

	private void DisableFPSRigidBodyWalker()
	{
		FPSRigidBodyWalker.code.sprintActive = false;
		FPSPlayer.code.FPSWalkerComponent.enabled = false;
	}

	/// <summary>
	/// Stores where to go next so RPC_Exit can chain into it once leaving completes; switching to
	/// this same boat is ignored.
	/// </summary>
	public void ExitBoat(Boat _nextBoat = null, BoatSeat _nextSeat = null, HelicopterController helicopterController = null)
	{
		if (_nextBoat == this)
		{
			return;
		}
		nextBoat = _nextBoat;
		nextSeat = _nextSeat;
		nextHelicopter = helicopterController;
		RPC_IfExit(Runner.LocalPlayer);
	}

	/// <summary>
	/// Only the current driver can leave. Setting LeftID hands that player's dummy back on every
	/// peer, and StayPos is set to the current spot so the boat stays there.
	/// </summary>
	[Rpc(RpcSources.All, RpcTargets.StateAuthority, InvokeResim = true)]
	public void RPC_IfExit(PlayerRef playerRef)
	{
		if (ControllerID == playerRef)
		{
			StayPos = transform.position;
			ControllerID = (PlayerRef)(-99);
			LeftID = playerRef;
			EngineOn = false;
			MoveState = 0;
			if (M_Sail)
			{
				M_Sail.LiftingSail(false);
			}
			Object.RemoveInputAuthority();
			RPC_Exit(playerRef);
		}
	}

	/// <summary>
	/// Runs on the leaving player. The player is placed at StayPos only when no next vehicle was
	/// chosen; otherwise the chained request moves them on. The next-target fields are read from
	/// this client's ExitBoat call.
	/// </summary>
	[Rpc(RpcSources.StateAuthority, RpcTargets.All, InvokeResim = true)]
	public void RPC_Exit([RpcTarget] PlayerRef playerRef)
	{
		isPlayerDriving = false;
		FPSPlayer.code.GetComponent<Collider>().enabled = true;
		FPSPlayer.code.GetComponent<CharacterController>().enabled = true;
		Global.code.Player.drivingObject = null;
		if (!nextBoat && !nextSeat && !nextHelicopter)
		{
			FPSPlayer.code.transform.position = StayPos;
			FPSPlayer.code.transform.forward = FPSLocator.forward;
		}
		Global.code.uiCombat.HideVehicleTips();
		FPSPlayer.code.FPSWalkerComponent.enabled = true;
		FPSPlayer.code.MouseLookComponent.ResetDirtion();
		FPSPlayer.code.transform.SetParent(null);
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

	public void PushBoat(Vector3 force)
	{
		// Ignored while the local player drives or sits.
		if (Global.code.Player.drivingObject || Global.code.Player.seatObject)
		{
			return;
		}
		// Scaling by mass makes the impulse change velocity by 3×force whatever the boat's mass.
		RPC_PushBoat(force * Rigid.mass * 3f);
	}

	/// <summary>
	/// Pausing the StayPos pull for 3 s lets the boat drift; afterwards its new position becomes
	/// StayPos. Each push restarts the timer.
	/// </summary>
	[Rpc(RpcSources.All, RpcTargets.StateAuthority)]
	public void RPC_PushBoat(Vector3 force)
	{
		Rigid.AddForce(force, ForceMode.Impulse);
		startControlPos = false;
		CancelInvoke("ResetStartControlPos");
		Invoke("ResetStartControlPos", 3f);
	}

	private void ResetStartControlPos()
	{
		StayPos = transform.position;
		startControlPos = true;
	}

	/// <summary>
	/// Sent from the host to the driver, because the driver's client runs the boat physics.
	/// </summary>
	[Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority)]
	public void RPC_ShipUtilitiesAddForce(float _ProvidedForce)
	{
		Rigid.AddForce(_ProvidedForce * engineForward.forward * Runner.DeltaTime * 100f);
		float selfTorque = Rigid.velocity.magnitude / SelfTorqueRadio;
		Rigid.AddTorque(selfTorque * engineForward.up * Runner.DeltaTime * 100f);
	}

	/// <summary>
	/// Forward thrust is scaled by Booster, reverse is half power without boost, and 0 only records
	/// the state.
	/// </summary>
	public void AddForce(int index)
	{
		moveState = index;
		if (index == 1)
		{
			Rigid.AddForce(enginePower * engineForward.forward * Booster);
		}
		else if (index == -1)
		{
			Rigid.AddForce(-enginePower * engineForward.forward * 0.5f);
		}
	}

	/// <summary>
	/// Steering yaw plus a roll against the turn direction that grows with speed.
	/// ForwardSteeringOnly also scales yaw by speed, so a boat at rest cannot turn.
	/// </summary>
	public void AddTorque(int index)
	{
		rotateState = index;
		if (index == 1)
		{
			if (ForwardSteeringOnly)
			{
				Rigid.AddTorque(steeringForce * engineForward.up * Rigid.velocity.magnitude * 100f);
			}
			else
			{
				Rigid.AddTorque(steeringForce * engineForward.up * 100f);
			}
			Rigid.AddTorque(-rotatingForce * engineForward.forward * Rigid.velocity.magnitude * 100f);
		}
		else if (index == -1)
		{
			if (ForwardSteeringOnly)
			{
				Rigid.AddTorque(-steeringForce * engineForward.up * Rigid.velocity.magnitude * 100f);
			}
			else
			{
				Rigid.AddTorque(-steeringForce * engineForward.up * 100f);
			}
			Rigid.AddTorque(rotatingForce * engineForward.forward * Rigid.velocity.magnitude * 100f);
		}
	}

	/// <summary>
	/// Every 2 s the host releases a boat whose driver is set but not seated and has no player
	/// dummy in the world, resetting engine, move state, sail and input authority.
	/// </summary>
	private void ResetBoat()
	{
		if (FPSLocator.childCount == 0 && TPSlocator.childCount == 0 && ControllerID != (PlayerRef)(-99))
		{
			playerDummy = WorldScene.code.allPlayerDummies.items.Find((Transform t) => t != null && t.GetComponent<PlayerDummy>().PlayerRef == ControllerID);
			if (!playerDummy)
			{
				if (M_Sail)
				{
					M_Sail.LiftingSail(false);
				}
				StayPos = transform.position;
				ControllerID = (PlayerRef)(-99);
				EngineOn = false;
				MoveState = 0;
				Object.RemoveInputAuthority();
			}
		}
	}

	public void DestroySelf()
	{
		// Only the host drops the storage contents as a bag, and only when storage is non-empty
		// and the global data is valid; the sound and effect play on every peer.
		if (Object.HasStateAuthority && M_Storage && !M_Storage.Storage.IsEmpty() && GlobalDataHelper.IsGlobalDataValid())
		{
			Mainframe.code.M_GlobalData.RPC_GenerateDroppedBag(M_Storage.Storage.GetMinSizeItemsNetworkArray(), transform.position, false, "");
		}
		if (DestroyClip)
		{
			PlayAudioAtPos.PlayClipAt(DestroyClip, transform.position, 1f, 1f, 5f, 15f, 2f);
		}
		if (DestroyEffect)
		{
			DestroyEffect.SetActive(true);
		}
		// A local player driving this boat takes 50 damage and is ejected.
		if (Global.code.Player.drivingObject && Global.code.Player.drivingObject == this)
		{
			Global.code.Player.AddHealth(-50f, 1, FPSPlayer.code.transform.position, false, true, false);
			ExitBoat(null, null, null);
		}
	}

	/// <summary>
	/// StayPos is refreshed so the stopped boat is held where it is.
	/// </summary>
	[Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
	public void RPC_ShutDown()
	{
		EngineOn = false;
		StayPos = transform.position;
		MoveState = 0;
	}

	[Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
	public void RPC_ChangeBoosterValue(float value)
	{
		Booster = value;
	}

	[Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority, InvokeResim = true)]
	public void RPC_ChangePosition(Vector3 position)
	{
		transform.position = position;
	}

	[Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority, InvokeResim = true)]
	public void RPC_ChangeRotation(Quaternion quaternion)
	{
		transform.rotation = quaternion;
	}

	/// <summary>
	/// Same engine-start rule as ApplyInput; the turn variant stores no state.
	/// </summary>
	[Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
	public void RPC_ChangeMoveState(int index)
	{
		MoveState = index;
		if (MoveState != 0 && !EngineOn)
		{
			if (M_Tank)
			{
				EngineOn = M_Tank.HaveFuel(ConsumeFuelAmount);
			}
			else
			{
				EngineOn = true;
			}
		}
	}

	[Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
	public void RPC_ChangeRotationState(int index)
	{
		if (index != 0 && !EngineOn)
		{
			if (M_Tank)
			{
				EngineOn = M_Tank.HaveFuel(ConsumeFuelAmount);
			}
			else
			{
				EngineOn = true;
			}
		}
	}

	/// <summary>
	/// On start it plays the start clip and starts the loop after 1 s; on stop it plays the stop
	/// clip and cuts the loop. The interaction display is refreshed in both cases.
	/// </summary>
	private static void EngineOnChanged(Changed<Boat> changed)
	{
		Boat boat = changed.Behaviour;
		if (boat.EngineOn)
		{
			if (boat.sndEngineStart)
			{
				boat.audEngineStart.PlayOneShot(boat.sndEngineStart);
			}
			boat.audEngineLoop.PlayDelayed(1f);
		}
		else
		{
			if (boat.sndEngineStop)
			{
				boat.audEngineStart.PlayOneShot(boat.sndEngineStop);
			}
			boat.audEngineLoop.Stop();
		}
		if (boat.interaction)
		{
			boat.interaction.RefreshDisplay();
		}
	}

	/// <summary>
	/// Sets the base engine pitch to pitchBias+2 forward, +1 idle and +1.5 reverse. For example, a
	/// pitchBias of 0 going forward with a Booster of 1.5 gives a target of 3 in
	/// FixedUpdateNetwork.
	/// </summary>
	private static void MoveStateChanged(Changed<Boat> changed)
	{
		Boat boat = changed.Behaviour;
		if (boat.MoveState == 1)
		{
			boat.tempTargetEnginePitch = boat.pitchBias + 2f;
			if (boat.PedalAudio)
			{
				boat.PedalAudio.PlayDelayed(1f);
			}
		}
		else if (boat.MoveState == 0)
		{
			boat.tempTargetEnginePitch = boat.pitchBias + 1f;
			if (boat.PedalAudio)
			{
				boat.PedalAudio.Stop();
			}
		}
		else if (boat.MoveState == -1)
		{
			boat.tempTargetEnginePitch = boat.pitchBias + 1.5f;
			if (boat.PedalAudio)
			{
				boat.PedalAudio.PlayDelayed(1f);
			}
		}
	}

	/// <summary>
	/// The new driver's dummy is parented to the third-person seat, with its NetworkTransform off
	/// and server control flagged, so it rides along with the boat; its "Inside" child is zeroed as
	/// well.
	/// </summary>
	private static void OnControllerIDChanged(Changed<Boat> changed)
	{
		changed.Behaviour.tempDummyTrasform = WorldScene.code.allPlayerDummies.items.Find((Transform t) => t != null && t.GetComponent<PlayerDummy>().PlayerRef == changed.Behaviour.ControllerID);
		if (changed.Behaviour.tempDummyTrasform)
		{
			Debug.LogError("changed.Behaviour.tempDummyTrasform " + changed.Behaviour.tempDummyTrasform);
			changed.Behaviour.tempDummy = changed.Behaviour.tempDummyTrasform.GetComponent<PlayerDummy>();
			changed.Behaviour.tempDummyTrasform.GetComponent<NetworkTransform>().enabled = false;
			changed.Behaviour.tempDummy.IsSeverControl = true;
			changed.Behaviour.tempDummyTrasform.SetParent(changed.Behaviour.TPSlocator.transform);
			changed.Behaviour.tempDummyTrasform.localPosition = Vector3.zero;
			changed.Behaviour.tempDummyTrasform.localEulerAngles = Vector3.zero;
			changed.Behaviour.tempDummyTrasform.Find("Inside").localPosition = Vector3.zero;
			changed.Behaviour.tempDummyTrasform.Find("Inside").localEulerAngles = Vector3.zero;
		}
		if (changed.Behaviour.interaction)
		{
			changed.Behaviour.interaction.RefreshDisplay();
		}
	}

	/// <summary>
	/// Reverses OnControllerIDChanged for the player who left: the dummy is unparented and its
	/// NetworkTransform re-enabled.
	/// </summary>
	private static void OnLeftIDChanged(Changed<Boat> changed)
	{
		changed.Behaviour.tempExitDummyTrasform = WorldScene.code.allPlayerDummies.items.Find((Transform t) => t != null && t.GetComponent<PlayerDummy>().PlayerRef == changed.Behaviour.LeftID);
		if (changed.Behaviour.tempExitDummyTrasform)
		{
			Debug.LogError("changed.Behaviour.tempExitDummyTrasform " + changed.Behaviour.tempExitDummyTrasform);
			changed.Behaviour.tempDummy = changed.Behaviour.tempExitDummyTrasform.GetComponent<PlayerDummy>();
			changed.Behaviour.tempExitDummyTrasform.SetParent(null);
			changed.Behaviour.tempExitDummyTrasform.GetComponent<NetworkTransform>().enabled = true;
			changed.Behaviour.tempDummy.IsSeverControl = false;
		}
	}

	/// <summary>
	/// Plays a random impact clip at volume Speed×0.3.
	/// </summary>
	private static void OnIfCollisionChanged(Changed<Boat> changed)
	{
		PlayAudioAtPos.PlayClipAt(changed.Behaviour.sndImpact[Random.Range(0, changed.Behaviour.sndImpact.Length)], changed.Behaviour.transform.position, changed.Behaviour.Speed * 0.3f, 1f, 5f, 15f, 2f);
	}

	/// <summary>
	/// Only the host reacts, collisions with player characters are ignored, and flipping the flag
	/// fires the sound callback on all peers.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		if (!Object || !Object.HasStateAuthority)
		{
			return;
		}
		if (collision.collider.GetComponent<PlayerCharacter>())
		{
			return;
		}
		IfCollision = !IfCollision;
	}

	/// <summary>
	/// The same object is returned each time, so a later call overwrites what an earlier caller
	/// holds.
	/// </summary>
	public BoatData GetBoatData(int _BuildingID)
	{
		m_BoatData.SetBoatData(_BuildingID, this);
		return m_BoatData;
	}

	/// <summary>
	/// Restores pose, StayPos, fuel, storage and buoy colour; fuel and storage load only when the
	/// save data flags them, and M_Tank and M_Storage must then exist.
	/// </summary>
	public void LoadBoat(BoatData boatData)
	{
		transform.SetPositionAndRotation(boatData.Position, boatData.Rotation);
		StayPos = boatData.StayPos;
		if (boatData.HaveTank)
		{
			M_Tank.FuelAmount = boatData.FuelAmount;
		}
		if (boatData.HaveStorage)
		{
			M_Storage.LoadStorage(boatData.StorageSaveData);
		}
		if (M_Buoy)
		{
			M_Buoy.FlagColor = boatData.BuoyColorID;
		}
	}
}
