using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Runs a networked fuel generator for power appliances. The state authority owns the fuel, running
/// and supply values. Other peers reach it through RPCs, and the change callbacks refresh the
/// interaction display on every peer.
/// </summary>
public class ElectricGenerator:NetworkBehaviour
{
    /// <summary>
    /// ConsumptionOfFuel is multiplied by Supply on each ConsumeFuel tick. For example, 1 × Supply
    /// 5 removes 5 fuel every 10 seconds.
    /// </summary>
    public float ConsumptionOfFuel = 1;
    /// <summary>
    /// RPC_AddFuel clamps to fuelCapacity, and each accepted call adds one unit of fuel.
    /// </summary>
    public float fuelCapacity = 10000;
    
    [SerializeField]
    private GameObject generatorOnIndicator;
    [SerializeField]
    private AudioClip sndRefillTank;
    public Transform ActuatingLever;
    
    public AudioClip SndActuatingLever;
    public AudioClip SndStart;
    public AudioSource EngineAudio;

    public Interaction M_Interaction;

    public LocalizedString OutOfFuelHint;
    public LocalizedString BrokenWireHint;
    
    public WireComponent M_WireComponent;

    /// <summary>
    /// isSwitchOn is the position the player asked for, while isOn is whether the engine actually
    /// runs. The engine can be off with the switch on once fuel reaches zero, and FuelChanged
    /// restarts it on refuel.
    /// </summary>
    [Networked(OnChanged = nameof(isSwitchOnChanged))]
    public bool isSwitchOn { get; set; }
    
    [Networked(OnChanged = nameof(IsOnChanged))]
    public bool isOn { get; set; }
    
    [Networked(OnChanged = nameof(FuelChanged))]
    public float Fuel { get; set; }

    [Networked]
    public Quaternion ActuatingLeverRotation { get; set; }

    /// <summary>
    /// Supply is the summed Consumption of working appliances and is recomputed every frame while
    /// running. MaxSupply is the summed Consumption of every registered appliance, and
    /// CalculateSupply maintains it.
    /// </summary>
    [Networked(OnChanged = nameof(SupplyChanged))] 
    public float Supply { get; set; }
    
    [Networked(OnChanged = nameof(OnMaxSupplyChanged))] 
    public float MaxSupply { get; set; }

    /// <summary>
    /// When the list is non-empty, Update rotates entries 0 and 1, so it needs at least two
    /// entries.
    /// </summary>
    public List<Transform> FlyWheels=new List<Transform>();
    
    /// <summary>
    /// Appliances fills through CalculateSupply, and Update skips null entries.
    /// </summary>
    public List<WireComponent> Appliances=new List<WireComponent>();
    
    /// <summary>
    /// IsOnChanged raises OnIsOnChanged on every peer with the new running state.
    /// </summary>
    public event System.Action<bool> OnIsOnChanged;
    
    public GameObject BreakEffect;
    
    /// <summary>
    /// The indicator stays hidden until Spawned sets it from the networked isOn. The wire component
    /// is read from this GameObject, which replaces any value set in the inspector.
    /// </summary>
    private void Awake()
    {
        generatorOnIndicator.SetActive(false);
        M_WireComponent = GetComponent<WireComponent>();
    }

    /// <summary>
    /// connectAppliance holds the object most recently looked up by RPC_SyncWires.
    /// </summary>
    private NetworkObject connectAppliance;
    
    public override void Spawned()
    {
        // Only the authority resets the networked state and schedules fuel use. Other peers ask
        // for the wire list so they can rebuild their own wire visuals.
        if (Object.HasStateAuthority)
        {
            isSwitchOn = false;
            isOn = false;
            Fuel = 0;
            if (ActuatingLever)
            {
                ActuatingLeverRotation = ActuatingLever.rotation;
            }

            // InvokeRepeating finds the method by its string name, so renaming ConsumeFuel would
            // stop fuel use without any error. The first tick runs at once and then every 10
            // seconds.
            InvokeRepeating("ConsumeFuel", 0, 10);
        }
        else
        {
            RPC_AskForWires(Runner.LocalPlayer);
        }
        // This line runs on all peers so the indicator and display match the networked state at
        // spawn.
        generatorOnIndicator.SetActive(isOn);
        M_Interaction.RefreshDisplay();
    }
    
    /// <summary>
    /// Runs on the authority and sends one RPC_SyncWires per wire entry, tagged with the player who
    /// asked.
    /// </summary>
    [Rpc(RpcSources.All,RpcTargets.StateAuthority)]
    public void RPC_AskForWires(PlayerRef playerRef)
    {
        foreach (var element in M_WireComponent.wires)
        {
            RPC_SyncWires(playerRef, element.Key.M_buildingPiece.Object.Id, element.Value.WirePoints, element.Value.StartIndex, element.Value.EndIndex);
        }
    }
    
    /// <summary>
    /// All peers receive this RPC, but only the requesting player builds the wire. If the
    /// appliance's network ID can't be found locally, that wire is skipped.
    /// </summary>
    [Rpc(RpcSources.StateAuthority,RpcTargets.All)]
    public void RPC_SyncWires(PlayerRef playerRef,NetworkId wires,Vector3[] WiresPoints,int startParas,int endParas)
    {
        if (playerRef != Runner.LocalPlayer)
        {
            return;
        }
        connectAppliance = Runner.FindObject(wires);
        if (!connectAppliance)
        {
            return;
        }
        Wire tempwire = Utility.Instantiate<Wire>(RM.code.WirePrefab);
        tempwire.CreateDisplayModel(WiresPoints);
        tempwire.StartIndex = startParas;
        tempwire.EndIndex = endParas;
        tempwire.WirePoints = WiresPoints;
        M_WireComponent.Connect(connectAppliance.GetComponent<WireComponent>(),startParas,endParas,tempwire);
    }
    
    public void Update()
    {
        // Object is absent or invalid before spawn or after despawn, and networked properties must
        // not be touched then.
        if (!Object)
        {
            return;
        }

        if (!Object.IsValid)
        {
            return;
        }

        // Only the authority, and only while running, recomputes Supply and spins the flywheels.
        if (Object.HasStateAuthority && isOn)
        {

            //计算所有用电器总耗电
            Supply = 0;
            // For example, appliances using 2 and 3 with only the first working give Supply 2.
            for (int i = 0; i < Appliances.Count; i++)
            {
                if(Appliances[i]!=null&&Appliances[i].IsWorking)
                    Supply +=Appliances[i].Consumption;
            }

            if(FlyWheels.Count>0)
            {
                // Each flywheel turns 3 degrees per frame about its local z axis, so its speed
                // depends on frame rate.
                FlyWheels[0].Rotate(new Vector3(0,0,3),Space.Self);
                FlyWheels[1].Rotate(new Vector3(0,0,-3),Space.Self);
            }
        }
    }

    /// <summary>
    /// The Contains guards make a duplicate add, or the removal of an absent appliance, leave
    /// MaxSupply unchanged. Adding an appliance with Consumption 4 twice raises MaxSupply by 4 only
    /// once.
    /// </summary>
    public void CalculateSupply(WireComponent wireComponent,bool add=true)
    {
        if (add)
        {
            if (!Appliances.Contains(wireComponent))
            {
                Appliances.Add(wireComponent);
                MaxSupply += wireComponent.Consumption;
            }
        }
        else
        {
            if (Appliances.Contains(wireComponent))
            {
                Appliances.Remove(wireComponent);
                MaxSupply -= wireComponent.Consumption;
            }
        }
    }

    /// <summary>
    /// The engine restarts only when the switch is on and fuel remains.
    /// </summary>
    public void Repair()
    {
        if (isSwitchOn)
        {
            if (Fuel > 0)
            {
                isOn = true;
            }
        }
    }
    
    
    /// <summary>
    /// While the engine is off, an empty tank shows a red hint with the fuel bottle name. Otherwise
    /// the local lever rotation is sent to the other peers.
    /// </summary>
    public void InteractionProgress(float _InteractingTimer)
    {
        if (!isOn)
        {
            if (Fuel <= 0)
            {
                Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.bottleOfFuel.DisplayName, Color.red);
                return;
            }
            
            RPC_Rotation(Runner.LocalPlayer,ActuatingLever.rotation);
        }
    }
    
    [Rpc]
    public void RPC_Rotation(PlayerRef playerRef,Quaternion quaternion)
    {
        // The sender skips itself because its lever already has this rotation.
        if (playerRef != Runner.LocalPlayer)
        {
            ActuatingLever.rotation = quaternion;
        }
    }

    /// <summary>
    /// These checks run locally and only decide whether to ask. The authority checks capacity again
    /// because Fuel may change before the RPC arrives.
    /// </summary>
    public void AddFuel()
    {
        int Amount = Global.code.Player.GetItemAmountByID(RM.code.bottleOfFuel.ItemID);
        if (Fuel < fuelCapacity)
        {
            if (Amount > 0)
            {
                RPC_AddFuel(Runner.LocalPlayer);
            }
            else
            {
                Global.code.uiCombat.AddHint( Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.bottleOfFuel.DisplayName, Color.red);
            }
        }
    }
    
    /// <summary>
    /// Adds one unit, clamps to capacity and reports whether fuel was accepted. For example,
    /// capacity 10000 and fuel 9999.5 gives 10000.5, which is clamped to 10000 with pass true.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AddFuel(PlayerRef playerRef)
    {
        bool pass = false;
        if (Fuel < fuelCapacity)
        {
            Fuel += 1;
            if (Fuel >= fuelCapacity)
            {
                Fuel = fuelCapacity;
            }
            pass = true;
        }
        RPC_ConsumeFuel(playerRef,pass);
    }
    
    
    /// <summary>
    /// Only on the requesting player's machine, and only when the authority accepted, this plays
    /// the refill sound and removes one fuel bottle. The bottle is therefore taken after the fuel
    /// is added.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConsumeFuel(PlayerRef playerRef,bool pass)
    {
        if (playerRef != Runner.LocalPlayer)
        {
            return;
        }

        if (pass)
        {
            PlayAudioAtPos.PlayClipAt(sndRefillTank, transform.position, 1f, 1f, 5f, 15f, 2f);
            Global.code.Player.ConsumeItem(RM.code.bottleOfFuel.ItemID, 1);
        }
    }
    
    /// <summary>
    /// On the authority, a change in fuel drives isOn. An empty tank stops the engine, and a refill
    /// with the switch on restarts it.
    /// </summary>
    static void FuelChanged(Changed<ElectricGenerator> changed)
    {
        if (changed.Behaviour.Object.HasStateAuthority)
        {
            if (changed.Behaviour.Fuel <= 0)
            {
                changed.Behaviour.isOn = false;
            }
            else
            {
                if (changed.Behaviour.isSwitchOn)
                {
                    changed.Behaviour.isOn = true;
                }
            }
        }
        changed.Behaviour.M_Interaction.RefreshDisplay();
    }
    static void BrokenChanged(Changed<ElectricGenerator> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();
    }
    
    static void SupplyChanged(Changed<ElectricGenerator> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();
    }
    
    static void OnMaxSupplyChanged(Changed<ElectricGenerator> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();
    }

    /// <summary>
    /// Runs on each peer to sync the indicator, the start sound and the engine loop, then notifies
    /// OnIsOnChanged listeners.
    /// </summary>
    static void IsOnChanged(Changed<ElectricGenerator> changed)
    {
        ElectricGenerator electricGenerator = changed.Behaviour;
        electricGenerator.generatorOnIndicator.SetActive(electricGenerator.isOn);
        if (electricGenerator.isOn)
        {
            RM.code.PlayOneShot(electricGenerator.SndStart,1);
            electricGenerator.EngineAudio.Play();
        }
        else
        {
            electricGenerator.EngineAudio.Stop();
        }
        electricGenerator.OnIsOnChanged?.Invoke(electricGenerator.isOn);
        electricGenerator.M_Interaction.RefreshDisplay();
    }

    static void isSwitchOnChanged(Changed<ElectricGenerator> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();
    }
    

    /// <summary>
    /// With no fuel, the player gets a yellow hint and no request is sent. Otherwise the authority
    /// is asked to flip the switch.
    /// </summary>
    public void Interact()
    {
        if (Fuel <= 0)
        {
            Global.code.uiCombat.AddHint(OutOfFuelHint.GetLocalizedString(), Color.yellow);
            return;
        }
        RPC_SwitchOnEvent(!isSwitchOn);
    }

    [Rpc(RpcSources.All,RpcTargets.StateAuthority)]
    public void RPC_SwitchOnEvent(bool tempValue)
    {
        // isOn is made to follow the requested switch value.
        isSwitchOn = tempValue;
        isOn = isSwitchOn;
        if (isSwitchOn)
        {
            if (Fuel > 0)
            {
                isOn = true;
            }
        }
        else
        {
            isOn = false;
        }
    }


    // Energy consumption event every 10 seconds
    public void ConsumeFuel()
    {
        // The checks run in order: the object must exist, this peer must hold state authority, and
        // the engine must be running.
        if (!Object)
        {
            return;
        }

        if (!Object.HasStateAuthority)
        {
            return;
        }

        if (!isOn)
        {
            return;
        }
        
        // For example, Fuel 50 with Supply 6 and consumption 1 leaves 44. Fuel 4 would reach -2,
        // be clamped to 0 and stop the engine. Supply 0 burns nothing.
        Fuel -= ConsumptionOfFuel*Supply;
        
        if (Fuel <= 0)
        {
            Fuel = 0;
            isOn = false;
        }
    }
    
    /// <summary>
    /// GetElectricGeneratorData refills and returns this same instance on every call, so a caller
    /// holding an earlier result sees it change.
    /// </summary>
    private ElectricGeneratorData m_ElectricGeneratorData=new ElectricGeneratorData();
    
    public ElectricGeneratorData GetElectricGeneratorData(int buildingID)
    {
        m_ElectricGeneratorData.SetElectricGeneratorData(buildingID, this);
        
        return m_ElectricGeneratorData;
    }
    
    public void LoadElectricGenerator( ElectricGeneratorData electricGeneratorData)
    {
        // The data is kept so that LoadWires can read its wire lists, so this must run before
        // LoadWires.
        m_ElectricGeneratorData = electricGeneratorData;
        Fuel = electricGeneratorData.fuel;
        isOn = electricGeneratorData.isOn;
        isSwitchOn = electricGeneratorData.isSwitchOn;
    }
    
    
    public void LoadWires()
    {
        // The three saved lists are parallel and indexed by i. A saved building ID that is missing
        // from BuildingsDic is skipped.
        for (int i = 0; i < m_ElectricGeneratorData.Wires.Count; i++)
        {
            if (Mainframe.code.SaveManager.BuildingsDic.ContainsKey(m_ElectricGeneratorData.Wires[i]))
            {
                Mainframe.code.M_GlobalData.WireConnect(Object.Id,Mainframe.code.SaveManager.BuildingsDic[m_ElectricGeneratorData.Wires[i]].Object.Id, m_ElectricGeneratorData.WiresPoints[i], m_ElectricGeneratorData.WiresstartIndexs[i].StartPara, m_ElectricGeneratorData.WiresstartIndexs[i].EndPara);
            }
        }
    }
}

public partial class ElectricGeneratorData
{
    /// <summary>
    /// Wires, WiresPoints and WiresstartIndexs always grow together, so index i describes one saved
    /// wire.
    /// </summary>
    public int BuildingID;
    public float fuel;
    public bool isOn;
    public bool isSwitchOn;
    public List<int> Wires;
    public List<Vector3[]> WiresPoints;
    public List<DubbleInt> WiresstartIndexs;

    public void SetElectricGeneratorData(int buildingID, ElectricGenerator electricGenerator)
    {
        BuildingID = buildingID;
        fuel = electricGenerator.Fuel;
        isOn = electricGenerator.isOn;
        isSwitchOn = electricGenerator.isSwitchOn;
        Wires.Clear();
        WiresPoints.Clear();
        WiresstartIndexs.Clear();
        foreach (var VARIABLE in electricGenerator.M_WireComponent.wires)
        {
            // Unity's null check skips entries whose appliance or wire was destroyed.
            if (VARIABLE.Key && VARIABLE.Value)
            {
                Wires.Add(VARIABLE.Key.M_buildingPiece.PieceID);
                WiresPoints.Add(VARIABLE.Value.WirePoints);
                // The larger index is stored first. For example, StartIndex 2 and EndIndex 5 are
                // saved as (5, 2), and LoadWires passes StartPara as the start index.
                if (VARIABLE.Value.StartIndex >= VARIABLE.Value.EndIndex)
                {
                    WiresstartIndexs.Add(new DubbleInt(VARIABLE.Value.StartIndex,VARIABLE.Value.EndIndex));
                }
                else
                {
                    WiresstartIndexs.Add(new DubbleInt( VARIABLE.Value.EndIndex,VARIABLE.Value.StartIndex ));
                }
            }
        }
    }

    /// <summary>
    /// The lists are created here so SetElectricGeneratorData can clear them without null checks.
    /// </summary>
    public ElectricGeneratorData()
    {
        Wires = new List<int>();
        WiresPoints = new List<Vector3[]>();
        WiresstartIndexs = new List<DubbleInt>();
    }
}

/// <summary>
/// As filled by ElectricGeneratorData, StartPara is always at least EndPara.
/// </summary>
public class DubbleInt
{
    public int StartPara;
    public int EndPara;

    public DubbleInt(int a,int b)
    {
        StartPara = a;
        EndPara = b;
    }
}
