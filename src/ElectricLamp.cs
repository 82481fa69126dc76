/*
 * Drives a networked lamp whose light depends on both a player switch and a power check. Interact
 * flips or forces the switch and sends RPC_ChangeState to the state authority. The authority also
 * polls CheckState every second to turn isOn off when power, or the quest precondition if one is
 * set, is missing, and on when the switch is on. IsOnChanged passes each isOn change to every
 * peer, and ElectricLampData saves and restores both flags.
 */
using Fusion;
using NWH.DWP2.WaterObjects;
using System;
using UnityEngine;

public class ElectricLamp : NetworkBehaviour
{
	#region


	/// <summary>
	/// Result of the last power check. On the state authority, each CheckState tick refreshes it,
	/// and RPC_ChangeState reads it to decide whether the new switch value lights the lamp at once.
	/// </summary>
	private bool _existPowerSource;

	private LightIndicator _indicator => interaction.InteractionIndicator as LightIndicator;
	[SerializeField]
	private GameObject lampLightSource;

	[SerializeField] private Interaction interaction;

    public MeshRenderer LightRenderer;
	public int MaterialIndex = 0;


	public WireComponent M_WireComponent;


	[Networked(OnChanged = nameof(IsOnChanged))]
	[SerializeField]
	[UnityEngine.Scripting.PreserveAttribute]
	public bool isOn { get; set; }


	[Networked(OnChanged = nameof(isSwitchOnChanged))]
	[SerializeField]
	[UnityEngine.Scripting.PreserveAttribute]
	public bool isSwitchOn { get; set; } = true;


	public bool IsCeilingLamp = false;

	public QuestProgressCondition M_Precondition;
    #endregion

    private void Awake()
    {
        lampLightSource.SetActive(false);

        if (M_WireComponent == null)
        {
            M_WireComponent = GetComponent<WireComponent>();
        }
    }


    /// <summary>
    /// Runs on the state authority. With power, the switch value goes straight into isOn, so
    /// switching off turns the light off immediately. Without power, only the switch is stored, and
    /// the next CheckState keeps the lamp dark.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority, Channel = RpcChannel.Reliable)]
    public void RPC_ChangeState(bool _isOn)
    {
        isSwitchOn = _isOn;
        if (_existPowerSource)
        {
            isOn= isSwitchOn;
		}
    }


    public override void Spawned()
    {
        IsCeilingLamp = false;

      

        // Only the authority seeds the networked flags, with the switch on and the light off, and
        // leaves CheckState to light the lamp once power or the precondition allows it.
        if (Object.HasStateAuthority)
        {
            isSwitchOn = IsCeilingLamp;
            isSwitchOn = true;

            if (M_Precondition)
            {
                isSwitchOn = true;
            }

            isOn = false;
        }

        CheckState();

        if (LightRenderer)
        {
            LightRenderer.materials[MaterialIndex] = new Material(LightRenderer.materials[MaterialIndex]);
            LightRenderer.materials[MaterialIndex].DisableKeyword("_EMISSION");
        }


        // Polls once per second after a one-second delay; CheckState does nothing on peers without
        // state authority.
        InvokeRepeating("CheckState", 1f, 1f);
        lampLightSource.SetActive(false);
    }



    public void Interact(bool isStateOn = false)
	{
        // Ceiling lamps and lamps gated by a quest precondition ignore player toggling.
        if (IsCeilingLamp || M_Precondition)
            return;

		_existPowerSource= CheckPowerSource();

        if (!_existPowerSource)
        {
			Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.OutOfPowerHint.GetLocalizedString(), Color.yellow);
		}

		bool _isOn = false;
        // Inverts the current switch unless isStateOn forces it on. For example, a switch that is
        // on with isStateOn false goes off, while isStateOn true gives on either way. The RPC is
        // sent even without power, so the switch still moves while the hint shows.
        _isOn = !isSwitchOn;

		if (isStateOn)
		{
			_isOn = true;
		}

        RPC_ChangeState(_isOn);
    }



	[UnityEngine.Scripting.PreserveAttribute]
	private static void IsOnChanged(Changed<ElectricLamp> changed)
	{
        // Runs on each peer when isOn changes and applies it to the light object, the emission
        // keyword, the wire's working flag and the prompt.
        changed.Behaviour.lampLightSource.SetActive(changed.Behaviour.isOn);

        if (changed.Behaviour.LightRenderer)
        {
            if (changed.Behaviour.isOn)
            {
                changed.Behaviour.LightRenderer.materials[changed.Behaviour.MaterialIndex].EnableKeyword("_EMISSION");
            }
            else
            {
				changed.Behaviour.LightRenderer.materials[changed.Behaviour.MaterialIndex].DisableKeyword("_EMISSION");
			}
        }

        if (changed.Behaviour.M_WireComponent)
        {
            changed.Behaviour.M_WireComponent.IsWorking = changed.Behaviour.isOn;
        }

        if (changed.Behaviour.interaction)
        {
            changed.Behaviour.interaction.RefreshDisplay();
        }
    }

    [UnityEngine.Scripting.PreserveAttribute]
	private static void isSwitchOnChanged(Changed<ElectricLamp> changed)
	{
		if (changed.Behaviour.interaction)
		{
			changed.Behaviour.interaction.RefreshDisplay();
		}
	}


	/// <summary>
	/// These branches can only light a switched-on lamp or darken an unpowered one; turning the
	/// lamp off by switch is left to RPC_ChangeState. When a precondition is set, its IsOK replaces
	/// the power check entirely.
	/// </summary>
	void CheckState()
	{
		if (Object && Object.HasStateAuthority)
		{
            if (!M_Precondition)
            {

                _existPowerSource = CheckPowerSource();
                if (!_existPowerSource)
                {
                    if (isOn)
                    {
                        isOn = false;
                    }
                }
                else
                {
                    if (isSwitchOn && !isOn)
                    {
                        isOn = true;
                    }
                }
            }
            else
            {
                if (!M_Precondition.IsOK)
                {
                    if (isOn)
                    {
                        isOn = false;
                    }
                }
                else
                {
                    if (isSwitchOn && !isOn)
                    {
                        isOn = true;
                    }
                }
            }

			
        }

	}


	bool CheckPowerSource()
	{
		// Checks only the first wire connection: power exists when it has a generator that is on,
		// and an empty connection list gives false.
		if (M_WireComponent.connections.Count > 0 && M_WireComponent.connections[0].M_ElectricGenerator && M_WireComponent.connections[0].M_ElectricGenerator.isOn)
		{
            return true;
		}

        return false;
	}



    private void OnGeneratorIsOnChanged(bool generatorIsOn)
    {
		CheckState();
	}


	public void ChanegDisconnectProcess(float value)
	{
		_indicator.process.fillAmount = value;
	}



    /// <summary>
    /// A single shared instance is refilled on each call, so a later call overwrites data returned
    /// earlier.
    /// </summary>
    ElectricLampData M_ElectricLampData = new ElectricLampData();
    public ElectricLampData GetElectricLampData(int _BuildingID)
    {
        M_ElectricLampData.SetElectricLampData(_BuildingID, this);
        return M_ElectricLampData;
    }

    /// <summary>
    /// The next CheckState tick on the authority can still override the restored isOn to match the
    /// power state.
    /// </summary>
    public void LoadElectricLampData(ElectricLampData electricLampData)
    {
        this.isOn = electricLampData.isOn;
        this.isSwitchOn = electricLampData.isSwitchOn;
    }
}


public class ElectricLampData
{

    public int BuildingID;
    public bool isOn;
    public bool isSwitchOn;

    public void SetElectricLampData(int _BuildingID, ElectricLamp electricLamp)
    {
        BuildingID = _BuildingID;
        isOn = electricLamp.isOn;
        isSwitchOn = electricLamp.isSwitchOn;
    }
}
