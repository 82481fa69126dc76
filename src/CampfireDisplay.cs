/*
 * Runs a networked campfire workstation that burns wood fuel over time and shows the fire, the
 * wood models and the lid for every peer. The state authority owns Fuel and IsReady and, once
 * spawned, ticks a one-second timer that burns fuel while the linked workstation is working. A
 * client adds wood through a request and reply RPC pair that keeps the plank in its inventory
 * unless the fire accepted it. Changes to the networked values call static handlers on every peer,
 * which redraw the fire, the wood models, the lid and the interaction prompt.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.UI;

public class CampfireDisplay : NetworkBehaviour
{
    public Workstation M_Workstation;

    [SerializeField] private Animation Lid;
    [SerializeField] private Transform FoodRoot;
    [SerializeField] private GameObject fire;
    [SerializeField] private Interaction interaction;

    /// <summary>
    /// Number of one-second working ticks needed to burn one unit of fuel.
    /// </summary>
    [SerializeField] private int ConsumeFuelTime; //消耗Fuel时间
    public int ConsumeFuelTimer;

    public int MaxFuel;


    [Tooltip("得到最少的木炭数目")] public int MinCoalCount;
    [Tooltip("得到最多的木炭数目")] public int MaxCoalCount = 3;


    /// <summary>
    /// Each change, whether local or replicated, runs FuelChanged so the visuals follow the synced
    /// value.
    /// </summary>
    [Networked(OnChanged = nameof(FuelChanged))]
    public int Fuel { get; set; }


    [Networked(OnChanged = nameof(IsReadyChanged))]
    public bool IsReady { get; set; }


    /// <summary>
    /// Local lock set while an add-wood request is in flight, so a second click cannot send another
    /// request before the reply arrives.
    /// </summary>
    private bool CanWoodRequest; //是否可以进行添加柴火请求

    [SerializeField] private List<GameObject> Woods = new List<GameObject>();


    /// <summary>
    /// Only the state authority resets the values and starts the burn timer; every peer draws the
    /// wood models from the current Fuel, so a late joiner sees the right count.
    /// </summary>
    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            ConsumeFuelTimer = 0;
            Fuel = 0;
            IsReady = false;
            InvokeRepeating(nameof(CS), 1f, 1f);
        }


        ChangeWoodModelsCount();
        CanWoodRequest = true;
    }

    /// <summary>
    /// Runs once a second on the state authority. With ConsumeFuelTime 30, one fuel is burned for
    /// every 30 seconds the workstation works. While Fuel is zero the counter is reset before the
    /// increment, so it never builds up and counting restarts from one once wood is added.
    /// </summary>
    private void CS()
    {
        if (!Object.HasStateAuthority) return;
        if (!M_Workstation.IsWorking) return;
        if (Fuel <= 0) ConsumeFuelTimer = 0;
        //消耗柴火时间到，开始消耗柴火，
        ConsumeFuelTimer++;
        if (ConsumeFuelTimer >= ConsumeFuelTime)
        {
            ConsumeFuelTimer = 0;
            //有火源自动消耗 无火源不消耗
            Fuel -= 1;
            // Clamps at zero, because a decrement can take place while Fuel is already zero.
            if (Fuel < 0) Fuel = 0;
        }
    }

    public void Interact()
    {
        // While the workstation is ready no further interaction is passed on.
        if (IsReady) return;
        //当制作条制作中的时，不可放入食物
        M_Workstation.Interact();
    }


    //由外部调用设置制作状态
    public void SetIsReady(bool _isReady)
    {
        RPC_SetIsReady(_isReady);
    }

    //由外部调用设置制作状态
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_SetIsReady(bool _isReady)
    {
        if (Object.HasStateAuthority)
        {
            IsReady = _isReady;
        }
    }


    /// <summary>
    /// Checked on the caller before anything is sent. With no planks a red hint is shown and no
    /// request goes out; otherwise the lock is set and the request carries the local player so the
    /// reply can find them.
    /// </summary>
    public void AddFireWood()
    {
        if (!CanWoodRequest) return;
        if (Global.code.Player.GetItemAmountByID(RM.code.WoodPlank.ItemID) <= 0)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() +
                                    RM.code.WoodPlank.DisplayName, Color.red);
            return;
        }

        CanWoodRequest = false;
        RPC_AddWood(Runner.LocalPlayer);
    }

    /// <summary>
    /// On the state authority, fuel rises by one only below MaxFuel, and the result is broadcast in
    /// either case so the requester always gets its lock back.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AddWood(PlayerRef playerRef)
    {
        var pass = false;
        if (Fuel < MaxFuel)
        {
            Fuel++;
            pass = true;
        }

        RPC_ConsumeItem(playerRef, pass);
    }

    /// <summary>
    /// Every peer receives this, but only the player who asked acts on it. A plank is removed and
    /// the sound played only when the fuel was really added.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConsumeItem(PlayerRef playerRef, bool pass)
    {
        if (playerRef == Runner.LocalPlayer)
        {
            if (pass)
            {
                PlayAudioAtPos.PlayClipAt(Global.code.Player.sndAddFireWood[Random.Range(0, Global.code.Player.sndAddFireWood.Length)],
                    transform.position,volume:1f,minVolume:1f,minDis:5f,maxDis:15f);
                Global.code.Player.ConsumeItem(RM.code.WoodPlank.ItemID);
            }

            CanWoodRequest = true;
        }
    }


    /// <summary>
    /// Fire is switched off at zero fuel and switched on only while the workstation works; with
    /// fuel but no work the fire is left as it was.
    /// </summary>
    static void FuelChanged(Changed<CampfireDisplay> changed)
    {
        if (changed.Behaviour.Fuel <= 0)
        {
            changed.Behaviour.fire.SetActive(false);
        }
        else
        {
            if (changed.Behaviour.M_Workstation.IsWorking)
            {
                changed.Behaviour.fire.SetActive(true);
            }
        }

        changed.Behaviour.ChangeWoodModelsCount();
        changed.Behaviour.interaction.RefreshDisplay();
    }

    /// <summary>
    /// Raises the lid when ready; lowering it also puts the fire out.
    /// </summary>
    static void IsReadyChanged(Changed<CampfireDisplay> changed)
    {
        if (changed.Behaviour.IsReady)
        {
            changed.Behaviour.Display(true);
        }
        else
        {
            changed.Behaviour.Display(false);
            changed.Behaviour.fire.SetActive(false);
        }

        changed.Behaviour.interaction.RefreshDisplay();
    }

    /// <summary>
    /// 改变模型柴火的数量
    /// </summary>
    private void ChangeWoodModelsCount()
    {
        //显示当前的柴火量
        for (int i = 0; i < Woods.Count; i++)
        {
            // Shows the first Fuel models: with Fuel 2 and four models, indexes 0 and 1 show and 2
            // and 3 hide.
            Woods[i].SetActive(Fuel > i);
        }
    }


    public void Display(bool isStart)
    {
        if (isStart)
        {
            Lid.Play("LidUp");
        }
        else
        {
            Lid.Play("LidDown");
        }
    }

    public void HideFoods()
    {
        foreach (Transform t in FoodRoot)
        {
            t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows only the child whose Item id matches; each child of FoodRoot must carry an Item
    /// component.
    /// </summary>
    public void ShowFoodModel(int itemId)
    {
        foreach (Transform t in FoodRoot)
        {
            t.gameObject.SetActive(t.GetComponent<Item>().ItemID == itemId);
        }
    }


    public bool HasFuel()
    {
        return Fuel > 0;
    }


    public void ShowFire()
    {
        fire.SetActive(true);
    }
}
