/*
 * A networked charger takes one battery item from a player and charges it over time while a
 * powered generator is wired to it. It later hands back a battery holding the stored charge.
 * Interact chooses Charge or TakeBattery from IsReady, and each one sends a request RPC to the
 * state authority. The authority updates the networked state and replies to the requesting player
 * with a pass flag, so only that client consumes or receives the item. The authority runs
 * ChargeBattery once a second, and changes to the networked properties refresh the interaction
 * display, the battery model and the wire component.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// 充电站 电池组充电器
/// </summary>
public class BatteryCharger : NetworkBehaviour
{
    /// <summary>
    /// One snapshot object is reused, so each GetBatteryChargerData call overwrites the data
    /// returned by the previous call.
    /// </summary>
    private BatteryChargerData M_BatteryChargerData = new BatteryChargerData();

    /// <summary>
    /// Charge added on each ChargeBattery tick, which is once per second, in the same units as an
    /// item's Condition.
    /// </summary>
    public float ChargeSpeed;
    [SerializeField]
    private LocalizedString NoBatteryToChargeHint;
    [SerializeField]
    private LocalizedString NoBatteryToGetHint;

    public Interaction M_Interaction;
    public GameObject BatteryModel;
    public Animation Light;

    [HideInInspector]
    public WireComponent M_WireComponent;
    /// <summary>
    /// Adds up network tick time so the light animation replays about once per second while
    /// charging.
    /// </summary>
    private float timer = 0;

    /// <summary>
    /// 充电池
    /// </summary>
    private Item chargingBattery;


    public override void Spawned()
    {
        M_WireComponent = GetComponent<WireComponent>();
        // Only the state authority resets the charge values and schedules charging, with the first
        // call after 1 second and then every second. IsReady is not reset here.
        if (HasStateAuthority)
        {
            AmountOfElectricity = 0;
            MaxAmountOfElectricity = 0;
            IsWorking = false;
            InvokeRepeating("ChargeBattery", 1, 1);
        }
    }

    public override void FixedUpdateNetwork()
    {
        // While the game is paused with timeScale 0, the light timer does not advance.
        if (Time.timeScale == 0)
        {
            return;
        }
        if (IsWorking)
        {
            timer += Runner.DeltaTime;
            if (timer >= 1)
            {
                Light.Play();
                timer = 0;
            }
        }
    }

    public void ChargeBattery()
    {
        // InvokeRepeating keeps firing on the component, so this stops the tick once there is no
        // network object.
        if (!Object)
        {
            return;
        }

        if (!HasStateAuthority)
        {
            return;
        }

        // With no battery inserted nothing charges, and IsWorking is left as it is.
        if (!IsReady)
        {
            return;
        }

        // Power is checked again on every tick, so losing the generator stops charging and getting
        // it back resumes charging.
        if (!CheckPowerSource() && IsWorking)
        {
            IsWorking = false;
        }

        if (CheckPowerSource() && IsReady && !IsWorking)
        {
            IsWorking = true;
        }

        if (IsWorking)
        {
            AmountOfElectricity += ChargeSpeed;

            // Clamps at the battery's maximum. For example, with max 100, amount 98 and
            // ChargeSpeed 5 the sum is 103, so 100 is stored and work stops until the next tick's
            // power check sets it again.
            if (AmountOfElectricity >= MaxAmountOfElectricity)
            {
                IsWorking = false;
                AmountOfElectricity = MaxAmountOfElectricity;
            }
        }
    }

    /// <summary>
    /// Runs on the authority. Only a request made while the charger is empty passes, so if two
    /// players insert at once, the second finds IsReady true and gets pass false.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_IfCharge(PlayerRef playerRef, float cur, float max)
    {
        bool pass = false;
        if (!IsReady)
        {
            AmountOfElectricity = cur;
            // A negative battery condition is stored as 0.
            if (AmountOfElectricity <= 0)
            {
                AmountOfElectricity = 0;
            }
            MaxAmountOfElectricity = max;
            IsReady = true;
            pass = true;
        }

        // The reply goes to the requesting player whether or not the insert passed.
        RPC_Charge(playerRef, pass);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority)]
    public void RPC_Charge([RpcTarget] PlayerRef playerRef, bool pass)
    {
        // chargingBattery was set by this client's Charge, so the exact item it found is consumed
        // only once the authority has accepted it. A refused insert does nothing here.
        if (pass)
        {
            Global.code.Player.ConsumeSpecificItem(chargingBattery);
            RM.code.PlayOneShot(RM.code.sndLootCorpse, 1);
        }
    }

    /// <summary>
    /// Follows the same first-request-wins rule for removal, because IsReady turns false on the
    /// authority before the reply is sent.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_TakeBattery(PlayerRef player)
    {
        bool pass = false;
        if (IsReady)
        {
            IsReady = false;
            pass = true;
        }

        RPC_TakeItem(player, pass);
    }


    [Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority)]
    public void RPC_TakeItem([RpcTarget] PlayerRef player, bool pass)
    {
        if (pass)
        {
            // A new battery item is created instead of returning the inserted one, and its
            // condition comes from the synced charge.
            Item battery = Utility.Instantiate(RM.code.Battery);

            RM.code.PlayOneShot(RM.code.sndLootCorpse, UnityEngine.Random.Range(0.9f, 1.1f));

            // Caps the charge at the new item's MaxCondition. For example, a stored 120 with
            // MaxCondition 100 gives a battery at 100.
            if (AmountOfElectricity >= battery.MaxCondition)
            {
                AmountOfElectricity = battery.MaxCondition;
            }
            battery.Condition = AmountOfElectricity;
            // The inventory UI refreshes only when AddItem accepted the battery.
            if (Global.code.Player.playerStorage.AddItem(battery, true, false))
            {
                Global.code.uiInventory.Refresh();
            }
        }
        else
        {
            // Shown when the authority found the charger already empty, for example after another
            // player took the battery.
            Global.code.uiCombat.AddHint(NoBatteryToGetHint.GetLocalizedString(), Color.red);
        }
    }

    /// <summary>
    /// IsReady here is this client's copy of the networked value, and the authority's check inside
    /// the RPCs decides the real outcome.
    /// </summary>
    public void Interact()
    {
        if (!IsReady)
        {
            Charge();
        }
        else
        {
            TakeBattery();
        }
    }

    //玩家给充电池充电

    public void Charge()
    {
        Debug.Log("Charge  ");

        // The battery found is remembered so that RPC_Charge can consume that same item after the
        // authority accepts it.
        chargingBattery = Global.code.Player.GetBattery(false);
        if (!chargingBattery)
        {
            Global.code.uiCombat.AddHint(NoBatteryToChargeHint.GetLocalizedString(), Color.yellow);
            return;
        }
        // Sends the battery's current and maximum condition, which become the charger's starting
        // amount and its stopping point.
        RPC_IfCharge(Runner.LocalPlayer, chargingBattery.Condition, chargingBattery.MaxCondition);
    }

    /// <summary>
    /// 玩家取出 本机上已充电的电池组
    /// </summary>
    public void TakeBattery()
    {
        Debug.Log("  TakeBattery  ");

        RPC_TakeBattery(Runner.LocalPlayer);
    }

    /// <summary>
    /// True while a battery is inside the charger.
    /// </summary>
    [Networked(OnChanged = nameof(OnisReadyChanged))]
    public bool IsReady { get; set; }

    [Networked(OnChanged = nameof(OnIsWorkingChanged))]
    public bool IsWorking { get; set; }

    [Networked(OnChanged = nameof(AmountOfElectricityChanged))]
    public float AmountOfElectricity { get; set; }

    /// <summary>
    /// Both charge values share one callback, which only refreshes the display.
    /// </summary>
    [Networked(OnChanged = nameof(AmountOfElectricityChanged))]
    public float MaxAmountOfElectricity { get; set; }

    /// <summary>
    /// 通知充电器UI刷新
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    static void OnisReadyChanged(Changed<BatteryCharger> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();
        // The battery model is visible exactly while a battery is inserted.
        changed.Behaviour.BatteryModel.SetActive(changed.Behaviour.IsReady);
    }

    /// <summary>
    /// 通知充电器UI刷新
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    static void OnIsWorkingChanged(Changed<BatteryCharger> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();
        // The wire component is mirrored only if one is present.
        if (changed.Behaviour.M_WireComponent)
        {
            changed.Behaviour.M_WireComponent.IsWorking = changed.Behaviour.IsWorking;
        }
    }

    /// <summary>
    /// 通知充电器UI刷新
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    static void AmountOfElectricityChanged(Changed<BatteryCharger> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();
    }

    private bool CheckPowerSource()
    {
        // Only the first connection is checked: power needs it to lead to a generator that is
        // switched on.
        if (M_WireComponent.connections.Count > 0 && M_WireComponent.connections[0].M_ElectricGenerator && M_WireComponent.connections[0].M_ElectricGenerator.isOn)
        {
            return true;
        }
        return false;
    }

    public BatteryChargerData GetBatteryChargerData(int _BuildingID)
    {
        M_BatteryChargerData.SetBatteryChargerData(_BuildingID, this);

        return M_BatteryChargerData;
    }

    /// <summary>
    /// Setting these properties triggers their change callbacks, and charging continues from the
    /// restored IsWorking and amounts on the next tick.
    /// </summary>
    public void LoadBatteryChargerData(BatteryChargerData batteryChargerData)
    {
        IsReady = batteryChargerData.isReady;
        IsWorking = batteryChargerData.isWorking;

        AmountOfElectricity = batteryChargerData.AmountOfElectricity;
        MaxAmountOfElectricity = batteryChargerData.MaxAmountOfElectricity;

    }
}
