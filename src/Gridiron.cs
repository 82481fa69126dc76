/*
 * A grill synchronised with Fusion, where players add wood as fuel and raw food, then take or eat
 * the cooked result. The state authority runs a once-per-second tick. While there is fuel, the
 * tick advances cooking progress and burns one fuel per ConsumeFuelTime working ticks. When
 * progress reaches the maximum, it swaps the raw food id for the finished food id. Other peers ask
 * for changes through RPCs to the state authority, which checks them and answers with an RPC to
 * every peer; inventory effects happen only on the peer that asked. Networked change callbacks
 * show or hide the fire, wood models and food models.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public class Gridiron : NetworkBehaviour
{
    [Tooltip("一根木材的消耗时间")]
    [Header("经常需要调整的参数")]
    public int ConsumeFuelTime;//消耗一次燃料的时间
    [Tooltip("木头的最大数目")]
    public int MaxFuel; //木头的最大数量
    [Tooltip("一次烧烤所需时间")]
    public int CookTime;//一次烧烤的时间 边长需要的时间
    [Tooltip("得到最少的木炭数目")]
    public int MinCoalCount;     //烧烤好后 得到的木炭数目
    [Tooltip("得到最多的木炭数目")]
    public int MaxCoalCount = 3;

    [Header("其他")]
    [Space(25)]
    public GameObject fire;
    /// <summary>
    /// Filled in Awake from FoodHolder's children; GetFood searches it by ItemID for both raw and
    /// finished models.
    /// </summary>
    public List<Item> FoodModels = new List<Item>();
    /// <summary>
    /// Wood model i is shown when Fuel &gt; i, so the number of visible logs follows Fuel up to the
    /// list length.
    /// </summary>
    public List<GameObject> Woods = new List<GameObject>();
    [SerializeField]
    private GridironIndicator m_Indicator => Interaction.InteractionIndicator as GridironIndicator;//交互怪的显示界面
    public Item PrepareFood;//需要加热的食物
    public Item FinishFood;//加温结束的食物
    public Transform FoodHolder;//食物的父物体
    private int tempFoodId;

    [Header("控制是否完成了一次网络传输")]
    public bool CanWoodRequest = true;//是否请求了一次木头
    [SerializeField]
    private int ConsumeFuelTimer;
    [SerializeField]
    private Interaction Interaction;
    [SerializeField]
    private LocalizedString SmCookingHint;

    /// <summary>
    /// The same instance is refilled and returned by every GetGridironData call.
    /// </summary>
    private GridironData m_GridironData = new GridironData();

    private void Awake()
    {
        fire.SetActive(false);
        CanWoodRequest = true;//可以请求一次木头
        // Children are appended after any entries already in the list.
        for (int i = 0; i < FoodHolder.childCount; i++)//把绑定的食物添加到列表
        {
            FoodModels.Add(FoodHolder.GetChild(i).GetComponent<Item>());
        }
    }
    // Start is called before the first frame update
    private void Start()
    {

    }

    public override void Spawned()
    {
        // Only the authority resets the networked state and runs the tick; other peers receive
        // these values.
        if (Object.HasStateAuthority)
        {
            RawFood = 0;
            ItemInProduction = 0;
            MaxProductionTimer = 0;
            ProductionTimer = 0;
            Fuel = 0;
            IsCooking = false;
            IsWorking = false;
            IsFinished = false;

            // The method is found by its name string, so renaming CS breaks the tick.
            InvokeRepeating("CS", 1.0f, 1.0f);
        }
        // Runs on every peer so the wood models match the spawned Fuel value.
        ChangeWoodModelsCount();
    }

    private void CS()
    {
        // Stops the repeating invoke from touching state after the network object is gone.
        if (!Object)
        {
            return;
        }
        if (!Object.HasStateAuthority)
        {
            return;
        }
        //只有执行烧烤的时候才统计 进度条
        if (IsCooking)
        {
            bool found_fuel = true;
            if (Fuel <= 0)
            {
                found_fuel = false;
            }
            // Progress pauses while Fuel is 0. Example: with CookTime 5, the food finishes on the
            // fifth tick that has fuel, however many empty ticks come between.
            if (found_fuel)
            {
                ProductionTimer++;

                if (ProductionTimer >= MaxProductionTimer)
                {
                    // The finished id comes from the Food component on the raw item's template. If
                    // that component is missing, nothing changes and the check repeats on every
                    // later tick.
                    if (RM.code.ItemDictionary.TryGetValue(RawFood, out Item item))
                    {
                        if (item.TryGetComponent(out Food food))
                        {
                            GetFinalFood(food.FinishFood.GetComponent<Item>().ItemID);
                        }
                    }
                    else
                    {
                        BrideBexLogger.LogError(this, $"生食ID {RawFood} 不存在");
                    }
                }
            }
        }
        // GetFinalFood has cleared IsCooking by this point, so the tick that finishes the food
        // already sets IsWorking false.
        if (Fuel > 0 && IsCooking)
        {
            IsWorking = true;//证明正在工作
        }
        else
        {
            IsWorking = false;

            // Partial burn progress is dropped whenever cooking stops, so the next wood burns its
            // full ConsumeFuelTime.
            ConsumeFuelTimer = 0;
        }

        if (IsWorking)
        {
            ConsumeFuelTimer++;
        }

        // Example: with ConsumeFuelTime 3 and Fuel 2, Fuel drops to 1 after three working ticks
        // and to 0 after six.
        if (ConsumeFuelTimer >= ConsumeFuelTime)//燃烧需要耗时
        {
            ConsumeFuelTimer = 0;
            Fuel -= 1;
            if (Fuel < 0)
            {
                Fuel = 0;
            }
        }
    }

    public void SetTimeDone()
    {
        // The next fuelled tick increments past the maximum and completes the food.
        ProductionTimer = MaxProductionTimer;
    }

    /// <summary>
    /// With foodId 0 the food comes from the indicator's selected button and counts as a normal
    /// ingredient. Any other id is sent with waterAmount 1.
    /// </summary>
    public void AddRawFood(int foodId = 0)
    {
        if (m_Indicator == null)
        {
            return;
        }
        if (m_Indicator.CurrentSelectedBtn == null && foodId == 0)
        {
            return;
        }
        int waterAmount = 0;
        if (foodId == 0)
        {
            tempFoodId = m_Indicator.CurrentSelectedBtn.MoveFood();
            waterAmount = 0;
        }
        else
        {
            tempFoodId = foodId;
            waterAmount = 1;
        }
        // Nothing is sent when the selected button yields no id above zero.
        if (tempFoodId > 0)
            RPC_AddFood(Runner.LocalPlayer, tempFoodId, waterAmount);
    }
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AddFood(PlayerRef playerRef, int rawFoodId, int waterAmount)
    {
        //检查条件
        bool pass = false;
        // A normal ingredient is refused while cooking. Any add is refused while raw or finished
        // food is already present. Example: IsCooking true, RawFood 0, ItemInProduction 0,
        // waterAmount 1 is accepted.
        if ((IsCooking && waterAmount == 0) || (RawFood > 0) || (ItemInProduction > 0))//水试剂不能加入烹饪中的 水也不能加入原料
        {
            pass = false;
        }
        else
        {
            pass = true;
            ProductionTimer = 0;
            MaxProductionTimer = CookTime;

            // Without fuel the food just waits; ChaeakIfStartCooking starts it when wood arrives.
            if (!IsCooking && Fuel > 0)
            {
                IsCooking = true;
            }
            RawFood = rawFoodId;
        }
        //响应 仅限发送玩家 播放特效
        RPC_ConsumeFood(pass, playerRef, rawFoodId);
    }

    public void GetFinalFood(int foodId)
    {
        ProductionTimer = MaxProductionTimer;
        IsCooking = false;
        IsFinished = true;
        // On the authority, the ItemInProduction change callback clears RawFood, which hides the
        // raw model on every peer.
        ItemInProduction = foodId;
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConsumeFood(bool pass, PlayerRef connectionID, int itemId)
    {
        if (connectionID == Runner.LocalPlayer)
        {
            if (pass)
            {
                RM.code.PlayOneShot(Global.code.Player.sndAddFood, UnityEngine.Random.Range(0.9f, 1.1f));
                Global.code.Player.ConsumeItem(itemId);
            }
            else
            {
                Global.code.uiCombat.AddHint(SmCookingHint.GetLocalizedString(), Color.red);
            }
            Global.code.uiCombat.RefreshQuickSlot();
        }
        // Runs on every peer whether or not the add passed.
        Interaction.RefreshDisplay();
    }

    /// <summary>
    /// 吃得话 吃完马上开始木炭l
    /// </summary>
    public void EatFood()
    {
        RPC_TakeItem(Runner.LocalPlayer, true);
    }

    /// <summary>
    /// 取走半成品
    /// </summary>
    public void TakeWIPItem()
    {
        RPC_TakeItem(Runner.LocalPlayer, false);
    }

    /// <summary>
    /// 提取处理好的食物
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_TakeItem(PlayerRef playerRef, bool eat)
    {
        bool pass = false;
        int takenItemId = 0;
        // The reply is sent even when refused, but clients act only when pass is true.
        if (IsFinished == false)
        {
            pass = false;
        }
        else
        {
            IsCooking = false;
            IsFinished = false;
            pass = true;
            takenItemId = ItemInProduction;
            if (ItemInProduction > 0)
            {
                ItemInProduction = 0;
            }
        }
        //通知客户端 添加正确的物品
        RPC_OnConfirmTakeItem(playerRef, pass, takenItemId, eat);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_OnConfirmTakeItem(PlayerRef playerRef, bool pass, int itemId, bool eat)
    {
        if (pass)
        {
            if (playerRef == Runner.LocalPlayer)
            {
                if (RM.code.ItemDictionary.TryGetValue(itemId, out Item item))
                {
                    // The player receives a new instance of the dictionary item, not the entry
                    // itself.
                    Item confirmTakenItem = Utility.Instantiate(item);
                    if (!eat)//如果不是吃东西
                    {
                        // A failed AddItem only skips the refresh; the sound still plays.
                        if (Global.code.Player.playerStorage.AddItem(confirmTakenItem))
                        {
                            Global.code.uiInventory.Refresh();
                        }
                        RM.code.PlayOneShot(RM.code.sndLootCorpse, UnityEngine.Random.Range(0.9f, 1.1f));

                    }
                    else
                    {
                        Global.code.Player.UseItem(confirmTakenItem);
                        RM.code.PlayOneShot(Global.code.Player.sndEat, UnityEngine.Random.Range(0.9f, 1.1f));
                    }
                    // Example: MinCoalCount 1 and MaxCoalCount 3 give Random.Range(1, 4), so 1, 2
                    // or 3 coal.
                    if (MinCoalCount == 0 && MaxCoalCount == 0)
                        return;
                    Item coalItem = Utility.Instantiate(RM.code.Coal);
                    coalItem.Amount = UnityEngine.Random.Range(MinCoalCount, MaxCoalCount + 1);
                    if (Global.code.Player.playerStorage.AddItem(coalItem))
                    {
                        Global.code.uiInventory.Refresh();
                    }
                }
                else
                {
                    BrideBexLogger.LogError(this, $"物品 {itemId} 不存在");
                }
            }
        }
    }
    public void AddFireWood()
    {
        if (!CanWoodRequest)
        {
            return;
        }
        // This checks only the local inventory; the plank is removed later, when the authority
        // accepts.
        if (Global.code.Player.GetItemAmountByID(RM.code.WoodPlank.ItemID) <= 0)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.WoodPlank.DisplayName, Color.red);
            return;
        }
        CanWoodRequest = false;
        RPC_AddWood(Runner.LocalPlayer);
    }
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AddWood(PlayerRef playerRef)
    {
        bool pass = false;
        // At MaxFuel the wood is refused, but the reply is still sent so the requester can send
        // again.
        if (Fuel < MaxFuel)
        {
            Fuel += 1;
            pass = true;
            ChaeakIfStartCooking();
        }
        RPC_ConsumeWoodEvent(pass, playerRef);
        Interaction.RefreshDisplay();
    }
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConsumeWoodEvent(bool pass, PlayerRef playerRef)
    {
        if (playerRef == Runner.LocalPlayer)
        {
            if (pass)
            {
                PlayAudioAtPos.PlayClipAt(Global.code.Player.sndAddFireWood[Random.Range(0, Global.code.Player.sndAddFireWood.Length)],
                    transform.position, volumScale: 1, minDistance: 5, maxDistance: 15, rolloffScale: 2);//添加木材的音效
                Global.code.Player.ConsumeItem(RM.code.WoodPlank.ItemID);//消耗玩家的木头
            }
            // Reset whether or not the wood was accepted.
            CanWoodRequest = true;//木材添加结束 
        }
    }

    private void ChaeakIfStartCooking()
    {
        // Lets food added without fuel begin cooking once wood is supplied.
        if (!IsCooking && RawFood > 0)//发送请求 以免每次添加木头发送一次数组 消耗性能
        {
            IsCooking = true;
        }
    }

    [Networked]
    public int MaxProductionTimer { get; set; }
    [Networked]
    public int ProductionTimer { get; set; }
    /// <summary>
    /// 是否在烧烤
    /// </summary>
    [Networked(OnChanged = nameof(IsWorkingChanged))]
    public bool IsWorking { get; set; }
    [Networked(OnChanged = nameof(OnRawFoodChanged))]
    public int RawFood { get; set; }
    [Networked(OnChanged = nameof(OnItemInProductionChanged))]
    public int ItemInProduction { get; set; }
    [Networked(OnChanged = nameof(FuelChanged))]
    public int Fuel { get; set; }
    [Networked]
    public bool IsCooking { get; set; }
    /// <summary>
    /// 是否完成了烧烤
    /// </summary>
    [Networked(OnChanged = nameof(IsFinishedChanged))]
    public bool IsFinished { get; set; }

    /// <summary>
    /// 燃料发生某些变化后
    /// </summary>
    /// <param name="changed"></param>
    [UnityEngine.Scripting.Preserve]
    private static void FuelChanged(Fusion.Changed<Gridiron> changed)
    {
        // No fuel always hides the fire; with fuel it is shown only while cooking.
        // IsWorkingChanged also toggles it as the tick updates IsWorking.
        if (changed.Behaviour.Fuel <= 0)
        {
            changed.Behaviour.fire.SetActive(false);
        }
        else
        {
            if (changed.Behaviour.IsCooking)
                changed.Behaviour.fire.SetActive(true);
        }
        changed.Behaviour.ChangeWoodModelsCount();
        if (!changed.Behaviour.m_Indicator)
            return;
        changed.Behaviour.m_Indicator.RreshWoodAmount();
    }
    /// <summary>
    /// 添加木头后燃料模型变更
    /// </summary>
    private void ChangeWoodModelsCount()
    {
        for (int i = 0; i < Woods.Count; i++)
        {
            // Example: Fuel 2 with four models shows models 0 and 1.
            Woods[i].SetActive(Fuel > i);
        }
    }
    [UnityEngine.Scripting.Preserve]
    private static void IsWorkingChanged(Fusion.Changed<Gridiron> changed)
    {
        if (changed.Behaviour.IsWorking)
        {
            if (!changed.Behaviour.fire.activeSelf)
            {
                changed.Behaviour.fire.SetActive(true);
            }
        }
        else
        {
            if (changed.Behaviour.fire.activeSelf)
            {
                changed.Behaviour.fire.SetActive(false);
            }
        }
    }

    [UnityEngine.Scripting.Preserve]
    private static void IsFinishedChanged(Fusion.Changed<Gridiron> changed)
    {
        changed.Behaviour.Interaction.RefreshDisplay();//刷新界面
    }
    /// <summary>
    /// 食物发生某些变化后
    /// </summary>
    /// <param name="changed"></param>
    [UnityEngine.Scripting.Preserve]
    private static void OnRawFoodChanged(Fusion.Changed<Gridiron> changed)
    {
        if (changed.Behaviour.RawFood == 0)
        {
            // A zero id hides and forgets the previous raw model.
            if (changed.Behaviour.PrepareFood)
            {
                changed.Behaviour.PrepareFood.gameObject.SetActive(false);
                changed.Behaviour.PrepareFood = null;
            }
        }
        else
        {
            // The model is looked up among FoodHolder's children by ItemID.
            changed.Behaviour.PrepareFood = changed.Behaviour.GetFood(changed.Behaviour.RawFood);
            changed.Behaviour.PrepareFood.gameObject.SetActive(true);//激活食物
        }


        changed.Behaviour.Interaction.RefreshDisplay();
    }
    [UnityEngine.Scripting.Preserve]
    private static void OnItemInProductionChanged(Fusion.Changed<Gridiron> changed)
    {
        if (changed.Behaviour.ItemInProduction == 0)
        {
            if (changed.Behaviour.FinishFood)
            {
                changed.Behaviour.FinishFood.gameObject.SetActive(false);
                changed.Behaviour.FinishFood = null;
            }
        }
        else
        {
            // Only the authority writes networked state, so it alone clears RawFood; every peer
            // then hides the raw model through OnRawFoodChanged.
            if (changed.Behaviour.Object.HasStateAuthority)
            {
                changed.Behaviour.RawFood = 0;
            }
            changed.Behaviour.FinishFood = changed.Behaviour.GetFood(changed.Behaviour.ItemInProduction);
            changed.Behaviour.FinishFood.gameObject.SetActive(true);//激活食物
        }


        changed.Behaviour.Interaction.RefreshDisplay();
    }
    /// <summary>
    /// 根据物品Id获得食物
    /// </summary>
    /// <param name="ID"></param>
    /// <returns></returns>
    public Item GetFood(int ID)
    {
        // Linear search that returns the first model whose ItemID matches.
        for (int i = 0; i < FoodModels.Count; i++)
        {
            if (FoodModels[i].ItemID == ID)
            {
                return FoodModels[i];
            }
        }
        return null;
    }
    /// <summary>
    /// 切换选中的药水
    /// </summary>
    /// <param name="next"></param>
    public void ChangeSelectOne(bool next)
    {
        m_Indicator.ChangePotSelectOne(next);
    }
    /// <summary>
    /// 得到用来保存的数据
    /// </summary>
    /// <param name="_buildingID"></param>
    /// <returns></returns>
    public GridironData GetGridironData(int _buildingID)
    {
        // Refills the shared object, so a result kept from an earlier call changes as well.
        m_GridironData.SetGridironData(_buildingID, this);
        return m_GridironData;
    }
    /// <summary>
    /// 加载
    /// </summary>
    /// <param name="gridironData"></param>
    public void LoadGridiron(GridironData gridironData)
    {
        Fuel = gridironData.Fuel;
        ProductionTimer = gridironData.ProductionTimer;
        MaxProductionTimer = gridironData.MaxProductionTimer;
        // Food ids of zero leave the current networked values unchanged, not cleared.
        if (gridironData.PrepareFoodId > 0)//加载准备食物
        {
            RawFood = gridironData.PrepareFoodId;
        }
        if (gridironData.FinishFoodId > 0)//加载最终食物
        {
            ItemInProduction = gridironData.FinishFoodId;
        }

        IsCooking = gridironData.IsCooking;
        IsFinished = gridironData.IsFinished;
        IsWorking = gridironData.IsWorking;
    }
}
