/*
 * Runs a networked air-refill station: a player deposits an air tank, the station fills it while a
 * rocking rod runs, and the player takes the refilled tank back. Client calls go through RPCs to
 * the state authority, which holds the networked tank state (isReady, AmountOfAir,
 * MaxAmountOfAir). Change callbacks then update the tank model, the dial and the extractor on
 * every peer. The expected order is Fill, then air added through FillingAirTank, then TakeAirTank,
 * and a snapshot class saves and restores that state.
 */
using UnityEngine;
using NWH.DWP2.WaterObjects;
using UnityEngine.VFX;
using Fusion;
using System.Linq;
using UnityEngine.Localization;
using Cysharp.Threading.Tasks;

public class AirFillingStation : NetworkBehaviour
{
    public AirFillingStationExtractor Extractor;
    [SerializeField] LocalizedString NoTankToFillHint;
    [SerializeField] LocalizedString NoTankToGetHint;

    /// <summary>
    /// A single instance is reused by GetAirFillingStationData, so each call overwrites the object
    /// an earlier call returned.
    /// </summary>
    private AirFillingStationData M_AirFillingStationData = new AirFillingStationData();

    [Networked]
    public PlayerRef ControllerID { get; set; }

    [Networked(OnChanged = nameof(OnisReadyChanged))]
    public bool isReady { get; set; }

    [Networked(OnChanged = nameof(AmountOAirChanged))]
    public float AmountOfAir { get; set; }

    [Networked(OnChanged = nameof(RockingRodRunChanged))]
    public bool RockingRodRun { get; set; }

    [Networked(OnChanged = nameof(AmountOAirChanged))]
    public float MaxAmountOfAir { get; set; } 

    public Interaction M_Interaction;
    public GameObject AirtankModel;
    public Animation Light;
    public Transform AirMeter;

    float timer = 0;
    /// <summary>
    /// Set only on the client that calls Fill, which is why RPC_Filling consumes it only on that
    /// same client.
    /// </summary>
    Item airTank;


    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            AmountOfAir = 0;
            MaxAmountOfAir = 0;

        }
    }

    public void FillingAirTank(int airAmount)
    {
        RPC_AddAir(airAmount);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AddAir(int count)
    {
        // Example: with 95 of 100 and count 10, the sum 105 is clamped to 100. The next call finds
        // the tank full and stops the rocking rod instead.
        if (AmountOfAir < MaxAmountOfAir)
        {
            AmountOfAir += count;

            if(AmountOfAir >=  MaxAmountOfAir)
            {
                AmountOfAir = MaxAmountOfAir;
            }
        }
        else
        {
            RockingRodRun = false;
        }
    }

    public void Fill()
    {
        airTank = Global.code.Player.GetAirTank(false);

        if (airTank == null)
        {
            Global.code.uiCombat.AddHint(
                NoTankToFillHint.GetLocalizedString(), Color.yellow, -99, null);

            return;
        }

        // Sends the tank's condition and limit so the authority can load them; the item itself is
        // removed later by RPC_Filling.
        RPC_IfFilling(Runner.LocalPlayer,
            airTank.Condition, airTank.MaxCondition);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_IfFilling(PlayerRef playerRef, float cur, float max)
    {
        // A station already holding a tank ignores the request, so a second deposit neither loads
        // values nor consumes that player's item.
        if (!isReady)
        {
            AmountOfAir = cur;

            if (AmountOfAir <= 0)
            {
                AmountOfAir = 0;
            }

            MaxAmountOfAir = max;
            isReady = true;

            RPC_Filling(playerRef);
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_Filling(PlayerRef playerRef)
    {
        // Every peer receives this, but only the depositing player removes its tank.
        if(playerRef == Runner.LocalPlayer)
        {
            Global.code.Player.ConsumeSpecificItem(airTank);
            RM.code.PlayOneShot(RM.code.sndLootCorpse);
        }
    }

    public void TakeAirTank()
    {
        RPC_TakeBattery(Runner.LocalPlayer);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_TakeBattery(PlayerRef player)
    {
        bool pass = false;

        // Clearing isReady on the authority means only the first of several take requests gets
        // pass true; later ones get the no-tank hint.
        if (isReady)
        {
            isReady = false;
            pass = true;
        }

        RPC_TakeItem(player, pass);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_TakeItem(PlayerRef player, bool pass)
    {
        if (player == Runner.LocalPlayer)
        {
            if(pass)
            {
                Item item = Utility.Instantiate(RM.code.AirTank);

                RM.code.PlayOneShot(RM.code.sndLootCorpse, Random.Range(0.9f, 1.1f));

                // The new tank's condition is the stored air, capped at the MaxCondition of the
                // instantiated tank.
                if (AmountOfAir >= item.MaxCondition)
                {
                    AmountOfAir = item.MaxCondition;
                }

                item.Condition = AmountOfAir;

                if (Global.code.Player.playerStorage.AddItem(
                        item: item,
                        showHint: true, placeInEmptySlot: false))
                {
                    Global.code.uiInventory.Refresh();
                }
            }
            else
            {
                Global.code.uiCombat.AddHint(
                    NoTankToGetHint.GetLocalizedString(), Color.red, -99, null);
            }
        }

        // Runs on every peer and returns the dial to 125 degrees, the empty position of the
        // formula in AmountOAirChanged.
        if (AirMeter)
        {
            AirMeter.localEulerAngles = new Vector3(125, 90, 0);
        }
    }

    private static void OnisReadyChanged(Changed<AirFillingStation> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();
        changed.Behaviour.AirtankModel.SetActive(changed.Behaviour.isReady);
    }

    private static void AmountOAirChanged(Changed<AirFillingStation> changed)
    {
        if (changed.Behaviour.AirMeter)
        {
            // A ratio of 0 gives 125 degrees and a full tank gives 125 - 258 = -133; at half, 125
            // - 129 = -4.
            changed.Behaviour.AirMeter.localEulerAngles = new Vector3(changed.Behaviour.CheckAngle(125 - (258 * (changed.Behaviour.AmountOfAir / changed.Behaviour.MaxAmountOfAir))), 90, 0);
        }
        changed.Behaviour.M_Interaction.RefreshDisplay();
    }


    public void ChangeRockingRodState(bool isOn)
    {
        // Local pre-checks skip the RPC when the state would not change or the tank is already
        // full.
        if (isOn == RockingRodRun)
            return;

        if (AmountOfAir >= MaxAmountOfAir)
            return;

        RPC_Rotattion(Runner.LocalPlayer, isOn);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_Rotattion(PlayerRef playerRef, bool value)
    {
        RockingRodRun = value;
        ControllerID = playerRef;
    }

    private static void RockingRodRunChanged(Changed<AirFillingStation> changed)
    {
        changed.Behaviour.Extractor.OnSetRockingRodState(changed.Behaviour.RockingRodRun);
    }


    /// <summary>
    /// Maps an angle into the range -180 to 180 by shifting and unshifting 180. For example, 200
    /// gives 20 and is returned as -160, while -4 gives -184 and comes back as -4.
    /// </summary>
    public float CheckAngle(float value)
    {
        var angle = value - 180;

        if (angle > 0)
            return angle - 180;

        return angle + 180;
    }

    public AirFillingStationData GetAirFillingStationData(int _BuildingID)
    {
        M_AirFillingStationData.SetAirFillingStationData(_BuildingID, this);
        return M_AirFillingStationData;
    }

    public void LoadAirFillingStationData(AirFillingStationData airFillingStationData)
    {
        // Writing the networked properties fires the change callbacks, which refresh the tank
        // model and the dial.
        isReady = airFillingStationData.isReady;
        AmountOfAir = airFillingStationData.AmountOfAir;
        MaxAmountOfAir = airFillingStationData.MaxAmountOfAir;
    }
}

public class AirFillingStationData
{
    public int BuildingID;
    public bool isReady;
    public float AmountOfAir, MaxAmountOfAir;
    public void SetAirFillingStationData(int _BuildingID, AirFillingStation airFillingStation)
    {
        BuildingID = _BuildingID;
        isReady = airFillingStation.isReady;
        AmountOfAir = airFillingStation.AmountOfAir;
        MaxAmountOfAir = airFillingStation.MaxAmountOfAir;
    }
}
