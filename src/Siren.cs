/*
 * Runs a networked siren that sounds only while it is armed and wired to a running generator. Any
 * peer asks to arm or disarm it through an RPC to the state authority, which also polls power once
 * a second and sets the networked IsWorking flag. The change callback then drives the lamp, bar
 * animation, audio and point light on every peer, copies the state to the wire component and
 * refreshes the interaction display. Each siren adds its transform to the world's siren list on
 * spawn and removes it on destroy, and SirenData snapshots both flags for saving and loading.
 */
using UnityEngine;
using Fusion;
using UnityEngine.Scripting;

public partial class Siren : NetworkBehaviour
{
    public Animation WarningLamp;
    public AudioSource WarningAudioSource;
    public Light PointLight;
    public Animation Bar;

    private Light _light;

    private SirenData m_SirenData = new SirenData();

    public WireComponent M_WireComponent;

    [SerializeField] private Interaction interaction;
    private DoorIndicator _indicator => interaction.InteractionIndicator as DoorIndicator;


    [Networked] public bool IsReady { get; set; }
    [Networked(OnChanged = nameof(OnIsWorkingChanged))] public bool IsWorking { get; set; }

    [DefaultForProperty(nameof(IsReady), 0, 1)]
    [SerializeField] private bool _IsReady;


    [SerializeField]
    [DefaultForProperty(nameof(IsWorking), 1, 1)]
    private bool _IsWorking;

    
    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            IsReady = false;
            IsWorking = false;
            // Only the state authority polls, starting after one second and then every second, so
            // the other peers just receive the replicated flags.
            InvokeRepeating(nameof(CS), 1, 1f);
            
            
        }

        _light = WarningLamp.GetComponent<Light>();
        M_WireComponent = GetComponent<WireComponent>();

        _light.intensity = 0;
        PointLight.enabled = false;
        
        if (!WorldScene.code.Sirens.Contains(transform))
        {
            WorldScene.code.Sirens.Add(transform);
        }
    }

    /// <summary>
    /// With the default false this toggles arming by sending the opposite of IsReady. With true it
    /// only arms: if IsWorking is already true it returns, otherwise it sends true, so it never
    /// disarms.
    /// </summary>
    public void ChangeState(bool turnOn = false)
    {
        bool changeValue = false;

        if (turnOn == false)
        {
            changeValue = !IsReady;
        }
        else
        {
            if (turnOn == IsWorking) return;
            changeValue = true;
        }


        RPC_ChangeState(changeValue);
    }

    /// <summary>
    /// A working siren switches off once it loses power, and an armed idle one switches on once
    /// powered. A disarmed siren stays off.
    /// </summary>
    void CS()
    {
        if (!Object) return;
        if (IsWorking)
        {
            if (CheckPowerSource() == false)
            {
                IsWorking = false;
            }
        }
        else if (IsReady && CheckPowerSource())
        {
            IsWorking = true;
        }
    }
    
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_ChangeState(bool Value)
    {
        IsReady = Value;
        if (IsReady == false) 
        {
            // Disarming stops the siren at once instead of waiting for the next poll.
            IsWorking = false;
        }
    }

    
    [Preserve]
    static void OnIsWorkingChanged(Changed<Siren> changed)
    {
        if (changed.Behaviour.IsWorking)
        {
            changed.Behaviour.WarningLamp.Play("WarningLampAnim");
            changed.Behaviour.Bar.Play("TurnOnSiren");
            changed.Behaviour.WarningAudioSource.Play();
            changed.Behaviour.PointLight.enabled = true;
        }
        else
        {
            changed.Behaviour.WarningLamp.Stop();
            changed.Behaviour.Bar.Play("TurnOffSiren");
            changed.Behaviour.WarningAudioSource.Stop();
            changed.Behaviour._light.intensity = 0;
            changed.Behaviour.PointLight.enabled = false;
        }
        
        // The wire component may be absent, so it is checked before its state is copied.
        if (changed.Behaviour.M_WireComponent)
        {
            changed.Behaviour.M_WireComponent.IsWorking = changed.Behaviour.IsWorking;
        }
        
        changed.Behaviour.interaction.RefreshDisplay();
    }
    
    
  

    private void OnDestroy()
    {
        if (WorldScene.code.Sirens.Contains(transform))
        {
            WorldScene.code.Sirens.Remove(transform);
        }
    }

    bool CheckPowerSource()
    {
        // Only the first connection counts: its generator must exist and be on.
        if (M_WireComponent.connections.Count>0 && M_WireComponent.connections[0].M_ElectricGenerator && M_WireComponent.connections[0].M_ElectricGenerator.isOn)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// One SirenData instance is reused, so each call overwrites the snapshot returned by the
    /// previous call.
    /// </summary>
    public SirenData GetSirenData(int id)
    {
        m_SirenData.SetSirenData(id, this);
        return m_SirenData;
    }

    public void LoadSiren(SirenData sirenData)
    {
        IsReady = sirenData.IsReady;
        // A siren loaded as working without power is switched off by the next poll on the state
        // authority.
        IsWorking = sirenData.IsWorking;
    }
}

    
    public class SirenData
    {
        public int BuildingID;
        public bool IsReady;
        public bool IsWorking;

        public void SetSirenData(int id, Siren siren)
        {
            BuildingID = id;
            IsReady = siren.IsReady;
            IsWorking = siren.IsWorking;
        }
    }
