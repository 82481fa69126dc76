/*
 * Runs a networked still that turns seawater into fresh water while fuel burns. The state
 * authority owns the networked amounts. Once a second it advances a conversion timer and a fuel
 * timer, and moves one unit of seawater into the attached bucket each time the conversion timer
 * fills. Players act through a request pattern: a local method checks a cooldown flag and the
 * inventory, then sends an RPC to the state authority. The authority validates against the
 * networked values and answers only the requesting player with a pass flag, and that player then
 * consumes or receives items. OnChanged callbacks on every peer drive the fire, bucket dripping,
 * water meter and extractor from the networked values.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static UnityEngine.EventSystems.EventTrigger;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.UIElements;
#pragma warning disable 649

public class WaterDistriller : NetworkBehaviour
{

    [Header("经常需要调整的参数")]
    [Tooltip("最大木头数")]
    public int MaxFuel;
    [Tooltip("最大海水量")]
    public float MaxSeaWater = 5;

    [Tooltip("一根木材的消耗时间")]
    public int ConsumeFuelTime;
    [Tooltip("海水到淡水的转化时间")]
    public int TranslateTime;




    [Header("其他")]

    [Space(25)]

    public WaterBucket M_WaterBucket;

    public WaterExtractor M_WaterExtractor;

    public bool IsAdvanced;

    private WaterDistrillerIndicator M_Indicator => Interaction.InteractionIndicator as WaterDistrillerIndicator;

    [SerializeField] private Interaction Interaction;

    public Transform WaterMeter;


    public int maxFuel;


    public GameObject fire;




    [SerializeField] private LocalizedString NeedSeawaterBucketHint;

    [SerializeField] private LocalizedString NeedWaterBottleHint;

    public AudioClip sndRefillTank;
    public AudioClip sndRefillBottle;



    private WaterDistrillerData m_WaterDistrillerData = new WaterDistrillerData();


    /// <summary>
    /// Progress toward the next conversion, advanced only on the state authority and kept while the
    /// still is idle, so a paused still resumes where it left off.
    /// </summary>
    private int translateTimer;
    /// <summary>
    /// Reset to zero whenever IsWorking turns false, so partial burning time is dropped when the
    /// still stops.
    /// </summary>
    private int ConsumeFuelTimer;


    /// <summary>
    /// Local cooldown flags, cleared when a request is sent and restored by the reply RPC or by a
    /// 3-second Invoke, whichever comes first.
    /// </summary>
    public bool CanWoodRequest;
    public bool CanAddWaterRequest;
    public bool CanTakeWaterRequest;

 

    #region 生命周期


    private void Awake()
    {
        // The fire stays hidden until the fuel or working callbacks turn it on.
        fire.SetActive(false);

        CanWoodRequest = true;
        CanAddWaterRequest = true;
        CanTakeWaterRequest = true;
    }



    public override void Spawned()
    {

        // Only the state authority seeds the networked properties and runs the CS tick, so the
        // simulation advances in one place and other peers only react to changes.
        if (Object.HasStateAuthority)
        {
            Fuel = 0;
            WaterAmount = 0;
            SeawaterAmount = 0;
            IsWorking = false;
            RockingRodRun = false;
            // ControllerID keeps this fixed value until RPC_Rotattion records the player who moved
            // the rod.
            ControllerID = (PlayerRef)(-99);
            InvokeRepeating("CS", 1f, 1f);
        }
    }




    private void CS()
    {
        if (IfShowFire())
        {
            if (!IsWorking)
            {
                IsWorking = true;
            }

            // With TranslateTime 10, the tenth working tick removes one seawater, hands one unit
            // to the bucket and restarts the count.
            translateTimer++;
            if (translateTimer >= TranslateTime)
            {
                SeawaterAmount -= 1;

                M_WaterBucket.AddWater(1);

                translateTimer = 0;
            }

            ConsumeFuelTimer++;
            if (ConsumeFuelTimer >= ConsumeFuelTime)
            {
                // Fuel is clamped at zero; reaching zero makes IfShowFire fail on the next tick,
                // which sets IsWorking false.
                Fuel--;
                if (Fuel < 0)
                {
                    Fuel = 0;
                }
                ConsumeFuelTimer = 0;
            }

        }
        else
        {
            if (IsWorking)
            {
                IsWorking = false;
            }
        }
    }

    /// <summary>
    /// Pushing both timers to their thresholds makes the next working CS tick finish a conversion
    /// and burn a fuel unit at once.
    /// </summary>
    public void SetTimeDone()
    {
        translateTimer = TranslateTime;
        ConsumeFuelTimer = ConsumeFuelTime;
    }


    #endregion
 


    #region 加水


    /// <summary>
    /// The bucket path needs a held WaterContainer with amount above zero and respects the
    /// cooldown. The other path skips those checks and the cooldown and only sends the request.
    /// </summary>
    public void AddSeaWater(bool WaterBucket = true)//true wd脚本false 水渠脚本
    {
        if (WaterBucket)
        {
            if (!CanAddWaterRequest)
            {
                return;
            }

            if (Global.code.Player.weaponInHand == null || (Global.code.Player.weaponInHand && !Global.code.Player.weaponInHand.GetComponent<WaterContainer>()))
            {
                Global.code.uiCombat.AddHint(NeedSeawaterBucketHint.GetLocalizedString(), Color.red);
                return;
            }
            if (Global.code.Player.weaponInHand && Global.code.Player.weaponInHand.GetComponent<WaterContainer>() && Global.code.Player.weaponInHand.GetComponent<WaterContainer>().amount <= 0)
            {
                Global.code.uiCombat.AddHint(NeedSeawaterBucketHint.GetLocalizedString(), Color.red);
                return;
            }
        }


        if (WaterBucket)
        {
            CanAddWaterRequest = false;
            CancelInvoke("ResetCanAddWaterRequest");
            Invoke("ResetCanAddWaterRequest", 3);
        }


        // Kept locally so the reply, which comes back only to this player, knows whether to empty
        // the held container.
        useWaterBucket = WaterBucket;
        RPC_AddSeaWater(Runner.LocalPlayer,1);

       
    }
    private void ResetCanAddWaterRequest()
    {
        if (!CanAddWaterRequest)
        {
            CanAddWaterRequest = true;
        }
    }



    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]

    public void RPC_AddSeaWater(PlayerRef playerRef,int count)
    {
        bool pass=false;
        // Example: with MaxSeaWater 5 and SeawaterAmount 4.5, adding 1 gives 5, not 5.5. A full
        // tank or a non-positive count fails and also stops the rocking rod.
        if (count > 0 && SeawaterAmount < MaxSeaWater)
        {
            SeawaterAmount = Mathf.Min(SeawaterAmount + count, MaxSeaWater);
            pass = true;
        }
        else
        {
            pass = false;
            RockingRodRun = false;
       
        }


        RPC_ConsumeSeaWater(playerRef,pass);


    }
    private bool useWaterBucket;
    /// <summary>
    /// The [RpcTarget] parameter delivers this only to the requester. On a pass through the bucket
    /// path, the held container's amount is set to zero while the tank gained one unit. The
    /// cooldown is released here even when the request failed.
    /// </summary>
    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All)]
    public void RPC_ConsumeSeaWater([RpcTarget] PlayerRef playerRef, bool pass)
    {
        if (useWaterBucket)
        {
            if (pass)
            {
                if (Global.code.Player.weaponInHand && Global.code.Player.weaponInHand.GetComponent<WaterContainer>())
                {
                    Global.code.Player.weaponInHand.GetComponent<WaterContainer>().amount = 0;

                    PlayerWeapons.code.CurrentWeaponBehaviorComponent.ReFreshWaterBucketState();
                }

                RM.code.PlayOneShot(sndRefillTank, Random.Range(.9f, 1.1f));
            }
            CanAddWaterRequest = true;
        }



        Interaction.RefreshDisplay();
    }
    #endregion


    #region 取水


    /// <summary>
    /// Drinking has no cooldown or bottle check; the authority still needs WaterAmount above zero
    /// before the reply adds thirst and stamina.
    /// </summary>
    public void DrinkWater()
    {
        RPC_TakeItemEvent(Runner.LocalPlayer,true);
    }


    /// <summary>
    /// Requires one empty bottle in the inventory; the flag comes back through a passing reply or
    /// the 3-second timer.
    /// </summary>
    public void TakeWater()//添加事件并判断 请求
    {



        if (!CanTakeWaterRequest)
        {
            return;
        }

        if (Global.code.Player.GetItemAmountByID(RM.code.EmptyWaterBottle.ItemID) <= 0)
        {
            Global.code.uiCombat.AddHint(NeedWaterBottleHint.GetLocalizedString(), Color.red);
            return;
        }
        


        CanTakeWaterRequest = false;
        RPC_TakeItemEvent(Runner.LocalPlayer,false);
        CancelInvoke("ResetCanTakeWaterRequest");
        Invoke("ResetCanTakeWaterRequest", 3);

    }
    private void ResetCanTakeWaterRequest()
    {
        if (!CanTakeWaterRequest)
        {
            CanTakeWaterRequest = true;
        }
    }



    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_TakeItemEvent(PlayerRef playerRef,bool eat )
    {
        bool pass;
        // One unit is removed per accepted request, whether the player is drinking or filling a
        // bottle.
        if (WaterAmount <= 0)
        {
            pass = false;
        }
        else
          {
            WaterAmount -= 1;
            pass = true;
        }

        RPC_ConfirmTakeItemEvent(playerRef,pass,eat);

    }

    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All)]
    public void RPC_ConfirmTakeItemEvent([RpcTarget]PlayerRef playerRef,bool pass, bool eat)
    {

        if (pass)
        {
            if (!eat)
            {

                RM.code.PlayOneShot(sndRefillBottle, Random.Range(.9f, 1.1f));

                // The empty bottle is consumed before the fresh one is made; if the main storage
                // rejects the fresh bottle, it goes to the quick slots instead.
                Global.code.Player.ConsumeItem(RM.code.EmptyWaterBottle.ItemID);
                Transform t = Utility.Instantiate(RM.code.FreshWaterBottle).transform;
                if (!Global.code.Player.playerStorage.AddItem(t))
                {
                    Global.code.Player.quickSlotStorage.AddItem(t);
                }
                Global.code.uiCombat.RefreshQuickSlot();
            }
            else
            {
                Global.code.Player.Thirst += 40;
                Global.code.Player.Stamina += 40;
                RM.code.PlayOneShot(Global.code.Player.sndDrinkWater, Random.Range(.9f, 1.1f));
            }

            // A failed reply or a drinking reply leaves the take-water flag for the timer to
            // restore.
            if (!eat)
            {
                CanTakeWaterRequest = true;
            }
        }
      


    }
    #endregion


    #region 加木材




    public void AddFireWood()//添加事件并判断 请求
    {
        if (!CanWoodRequest)
        {
            return;
        }

        // The hint joins a shared missing-item text with the plank's display name.
        if (Global.code.Player.GetItemAmountByID(RM.code.WoodPlank.ItemID) <= 0)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.WoodPlank.DisplayName, Color.red);
            return;
        }



        CanWoodRequest = false;
        RPC_AddWood(Runner.LocalPlayer);
        CancelInvoke("ResetCanAddWoodRequest");
        Invoke("ResetCanAddWoodRequest", 3);

    }
    private void ResetCanAddWoodRequest()
    {
        if (!CanWoodRequest)
        {
            CanWoodRequest = true;
        }
    }


    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_AddWood(PlayerRef playerRef)
    {
        bool pass = false;
        // Each accepted plank adds one fuel up to MaxFuel; the plank is only taken from the player
        // once the reply passes.
        if (Fuel < MaxFuel)
        {
            Fuel++;
            pass = true;
        }

        RPC_ConsumeWood(playerRef, pass);
        Interaction.RefreshDisplay();

    }
    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All)]
    public void RPC_ConsumeWood([RpcTarget] PlayerRef playerRef, bool pass)
    {
        //加木材成功


        if (pass)
        {
            PlayAudioAtPos.PlayClipAt(Global.code.Player.sndAddFireWood[Random.Range(0, Global.code.Player.sndAddFireWood.Length)], transform.position, 1, 1, 5, 15, 2);
            Global.code.Player.ConsumeItem(RM.code.WoodPlank.ItemID);
        }


        // Released on both pass and fail, unlike the take-water flag.
        CanWoodRequest = true;
    }
    #endregion





    #region 状态同步

    /// <summary>
    /// These properties are written only by the state authority; their OnChanged callbacks run on
    /// peers when a value changes and update the visuals.
    /// </summary>
    [Networked(OnChanged = nameof(FuelChanged))] public int Fuel { get; set; }

    [Networked(OnChanged = nameof(SeawaterAmountChanged))] public float SeawaterAmount { get; set; }//当前海水空间存量
  
    [Networked(OnChanged = nameof(WaterChanged))] public float WaterAmount { get; set; }//当前淡水量
    [Networked(OnChanged = nameof(IsWorkingChanged))] public bool IsWorking { get; set; }

    [Networked(OnChanged = nameof(RockingRodRunChanged))] public bool  RockingRodRun { get; set; }//杠是否在运转
    [Networked] public Fusion.PlayerRef ControllerID { get; set; }//最后一次操控杠的玩家id


    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_Rotattion(PlayerRef playerRef,bool value)
    {
        RockingRodRun = value;
        ControllerID = playerRef;


    }


    #endregion


    #region 转换基础属性和网络属性


    /// <summary>
    /// Ignored when the state would not change or the seawater tank is already full; otherwise the
    /// authority records the new rod state and the requesting player.
    /// </summary>
    public void ChangeRockingRodState(bool isOn)
    {
        if (isOn == RockingRodRun)
        {
            return;
        }

        if (SeawaterAmount >= MaxSeaWater)
        {
            return;
        }

        RPC_Rotattion(Runner.LocalPlayer,isOn);

    }




    [Preserve]

    private static void RockingRodRunChanged(Changed<WaterDistriller> changed)
    {
        // The extractor mirrors every change of the rod state.
        changed.Behaviour.M_WaterExtractor.OnSetRockingRodState(changed.Behaviour.RockingRodRun);
    }



    [Preserve]
    private static void FuelChanged(Changed<WaterDistriller> changed)
    {

      
        // Fuel reaching zero shuts off the fire and dripping at once; a refuel only restarts them
        // if IfShowFire also holds, meaning there is seawater and the bucket is not full.
        if (changed.Behaviour.Fuel <= 0 )
        {
            changed.Behaviour.fire.SetActive(false);
            changed.Behaviour.M_WaterBucket.StopDropWater();
        }
        else
        {
            if(changed.Behaviour.IfShowFire())
            {
                changed.Behaviour.M_WaterBucket.StartDropWater();
                changed.Behaviour.fire.SetActive(true);

            }



        }

    }


    [Preserve]
    private static void SeawaterAmountChanged(Changed<WaterDistriller> changed)
    {


        if (changed.Behaviour.WaterMeter)
        {
            if (!changed.Behaviour.IsAdvanced)
            {
                // Maps the fill fraction onto 125 down to -133 degrees: empty gives 125, half
                // gives -4, and full gives 125-258 = -133. The advanced model turns the same X
                // angle with a 90-degree Y offset.
                changed.Behaviour.WaterMeter.localEulerAngles = new Vector3(changed.Behaviour.CheckAngle(125 - 258 * (changed.Behaviour.SeawaterAmount / changed.Behaviour.MaxSeaWater)), 0, 0);
            }
            else
            {
                changed.Behaviour.WaterMeter.localEulerAngles = new Vector3(changed.Behaviour.CheckAngle(125 - 258 * (changed.Behaviour.SeawaterAmount / changed.Behaviour.MaxSeaWater)), 90, 0);
            }
        }

        // The extractor is told about every seawater change.
        if (changed.Behaviour.M_WaterExtractor)
        {
            changed.Behaviour.M_WaterExtractor.OnAddSeaWater();
        }



        changed.Behaviour.Interaction.RefreshDisplay();

    }


    [Preserve]

    private static void WaterChanged(Changed<WaterDistriller> changed)
    {
        changed.Behaviour.M_WaterBucket.WaterChanged();

    }



    [Preserve]

    private static void IsWorkingChanged(Changed<WaterDistriller> changed)
    {



        if (changed.Behaviour.IsWorking)
        {
            if (!changed.Behaviour.fire.activeSelf)
            {
                changed.Behaviour.fire.SetActive(true);
            }
            changed.Behaviour.M_WaterBucket.StartDropWater();
        }
        else
        {
            if (changed.Behaviour.fire.activeSelf)
            {
                changed.Behaviour.fire.SetActive(false);

            }
            // Stopping clears fuel progress, so the next start needs a full ConsumeFuelTime of
            // burning before Fuel drops.
            changed.Behaviour.ConsumeFuelTimer = 0;
            changed.Behaviour.M_WaterBucket.StopDropWater();

        }

    }
    private bool IfShowFire()
    {
        // Working needs seawater, fuel and room in the bucket; WaterAmount at or above the
        // bucket's MaxFreshWater stops it.
        if (SeawaterAmount > 0 && Fuel > 0 && WaterAmount < M_WaterBucket.MaxFreshWater)
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Brings angles above 180 down by 360: 200 becomes -160, while 125 or -133 come back
    /// unchanged.
    /// </summary>
    public float CheckAngle(float value)
    {
        float angle = value - 180;
        if (angle > 0)

            return angle - 180;

        return angle + 180;
    }



    #endregion


    #region 存档

    /// <summary>
    /// Returns the same cached instance on each call, refilled from this still, so a caller that
    /// keeps it sees later saves overwrite it.
    /// </summary>
    public WaterDistrillerData GetWaterDistrillerData(int _buildingID)
    {
        m_WaterDistrillerData.SetWaterDistrillerData(_buildingID, this);
        return m_WaterDistrillerData;


    }
    /// <summary>
    /// Restores the four saved networked values; ControllerID, RockingRodRun and the local timers
    /// keep their current values.
    /// </summary>
    public void LoadWaterDistriller(WaterDistrillerData waterDistrillerData)
    {
        SeawaterAmount = waterDistrillerData.SeawaterAmount;
        Fuel = waterDistrillerData.Fuel;
        WaterAmount = waterDistrillerData.WaterAmount;
        IsWorking = waterDistrillerData.IsWorking;
    }


    #endregion
}
