/*
 * Runs a networked cooking fire. Players add wood planks as fuel and pick a recipe, and the cooked
 * dish is then collected together with some coal. The state authority owns all networked state and
 * advances it once a second in CS. Clients only send request RPCs, and the authority answers with
 * reply RPCs that act on the requesting player's inventory. OnChanged callbacks for the networked
 * properties keep the fire, the wood models, the lid animation and the interaction display in step
 * on every peer.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

public class Campfire : NetworkBehaviour
{
    [Tooltip("可以烹饪的菜单")]
    public List<CookBook> M_CookBooks = new();

    [Header("经常需要调整的参数")]
    [Tooltip("最大木头数")]
    public int MaxFuel;
    [Tooltip("一根木材的消耗时间")]
    public int ConsumeFuelTime;
    [Tooltip("得到最多的木炭数目")]
    public int MaxCoalCount = 3;
    [Tooltip("得到最少的木炭数目")]
    public int MinCoalCount;


    [Space(25)]
    [Header("其他")]
    public bool IsSenior;

    public List<GameObject> Woods = new();


    public FoodTable M_FoodTable;
    public GameObject fire;
    public Animation Lid;
    [SerializeField]
    private Interaction interaction;
    [SerializeField]
    private LocalizedString FoodNotReadyHint;

    private CampfireData m_CampfireData = new();


    [SerializeField]
    private int ConsumeFuelTimer;
    /// <summary>
    /// Local gate that blocks a second wood request until the authority's RPC_ConsumeItem reply
    /// comes back.
    /// </summary>
    private bool CanWoodRequest;

    [Networked]
    public int ItemInProduction { get; set; }
    [Networked]
    public int MaxProductionTimer { get; set; }
    [Networked]
    public int ProductionTimer { get; set; }

    /// <summary>
    /// Runs on every peer before spawn, so the fire starts unlit and the lid starts closed before
    /// any networked state arrives.
    /// </summary>
    private void Awake()
    {
        fire.SetActive(false);
        if (IsSenior)
        {
            Lid.Play("GLidDown");
        }
        else
        {
            Lid.Play("CLidDown");
        }

        CanWoodRequest = true;
    }

    public override void Spawned()
    {
        // Only the authority resets shared state and runs the one-second tick; other peers read
        // these values from the network.
        if (Object.HasStateAuthority)
        {
            ItemInProduction = 0;
            MaxProductionTimer = 0;
            ProductionTimer = 0;
            Fuel = 0;
            IsCooking = false;
            IsFinished = false;
            Prepared = false;
            IsWorking = false;
            ConsumeFuelTimer = 0;

            // Calls CS after a 1-second delay and then every 1 second, so all timers below count
            // in whole seconds.
            InvokeRepeating("CS", 1, 1);
        }

        // Runs on every peer so the wood models match the current Fuel right after spawn.
        ChangeWoodModelsCount();
    }

    private void CS()
    {
        if (!Object.HasStateAuthority)
        {
            return;
        }

        // Cooking time advances only while there is fuel. Example: with MaxProductionTimer 30, the
        // dish completes on the 30th tick that has fuel.
        if (IsCooking && Fuel > 0)
        {
            ProductionTimer++;
            if (ProductionTimer >= MaxProductionTimer)
            {
                GetFinalFood();
            }
        }

        // This check runs after the production step, so a tick that finishes the dish still counts
        // toward fuel use.
        if (Fuel > 0 && IsCooking)
        {
            IsWorking = true;
        }
        else
        {
            IsWorking = false;
            // Resetting the timer means a partial burn is dropped when cooking pauses or fuel runs
            // out.
            ConsumeFuelTimer = 0;
        }

        if (IsWorking) ConsumeFuelTimer++;

        // One plank burns per ConsumeFuelTime working seconds. For example, with 3 fuel and
        // ConsumeFuelTime 60, cooking can run 180 seconds.
        if (ConsumeFuelTimer >= ConsumeFuelTime)
        {
            ConsumeFuelTimer = 0;
            Fuel -= 1;
            if (Fuel < 0)
            {
                Fuel = 0;
            }
        }
    }

    public void StartCooking(CookBook _cookBook)
    {
        // Fuel is read on the caller's side. With no fuel, the recipe is marked Prepared but not
        // cooking, and ChaeakIfStartCooking later starts it when wood is added.
        RPC_CookingEvent(_cookBook.Harvested.GetComponent<Item>().ItemID, _cookBook.CookTime, Fuel > 0);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_CookingEvent(int itemID, int cookTime, bool isCooking)
    {
        // The cookTime argument is ignored. The authority uses the recipe's own CookTime and drops
        // requests for items that are not on this fire's menu.
        if (!TryGetRecipeCookTime(itemID, out int recipeCookTime))
        {
            return;
        }

        IsCooking = isCooking;
        Prepared = true;
        ProductionTimer = 0;
        MaxProductionTimer = recipeCookTime;
        ItemInProduction = itemID;
    }

    /// <summary>
    /// Returns the first cookbook whose harvested Item has the given ID, skipping null entries and
    /// entries without a harvested object.
    /// </summary>
    private bool TryGetRecipeCookTime(int itemID, out int recipeCookTime)
    {
        recipeCookTime = 0;
        foreach (var cookBook in M_CookBooks)
        {
            if (cookBook == null || cookBook.Harvested == null)
            {
                continue;
            }

            var harvestedItem = cookBook.Harvested.GetComponent<Item>();
            if (harvestedItem != null && harvestedItem.ItemID == itemID)
            {
                recipeCookTime = cookBook.CookTime;
                return true;
            }
        }

        return false;
    }

    public void GetFinalFood()
    {
        RPC_GetfinalFood();
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_GetfinalFood()
    {
        // Every peer builds its own display copy of the dish on the food table, while only the
        // authority changes the networked flags.
        GenerateFinalFood(ItemInProduction);
        if (Object.HasStateAuthority)
        {
            IsCooking = false;
            IsFinished = true;
            Prepared = false;
        }
        interaction.RefreshDisplay();
    }

    public void TakeWIPItem()
    {
        // Collection is checked by the authority, because the dish could already have been taken
        // by another player.
        RPC_AskforTakingItem(Runner.LocalPlayer, false);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AskforTakingItem(PlayerRef player, bool eat)
    {
        bool pass = false;
        int id = 0;
        // Succeeds only for a finished dish. In that case it clears all cooking flags and the item
        // ID before replying, so a second request gets pass false.
        if (IsFinished && ItemInProduction > 0)
        {
            IsCooking = false;
            IsFinished = false;
            Prepared = false;
            pass = true;
            id = ItemInProduction;
            if (ItemInProduction > 0)
            {
                ItemInProduction = 0;
            }
        }

        // The reply goes to every peer, and the eat flag is passed along unchanged.
        RPC_TakeItem(player, id, eat, pass);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_TakeItem(PlayerRef player, int foodID, bool eat, bool pass)
    {
        // Only the requesting player's client changes its own inventory or shows the not-ready
        // hint.
        if (player == Runner.LocalPlayer)
        {
            if (pass)
            {
                if (foodID > 0 && RM.code.ItemDictionary.TryGetValue(foodID, out var _item))
                {
                    var item = Utility.Instantiate(_item);
                    RM.code.PlayOneShot(RM.code.sndLootCorpse, UnityEngine.Random.Range(0.9f, 1.1f));
                    if (Global.code.Player.playerStorage.AddItem(item))
                    {
                        Global.code.uiInventory.Refresh();
                    }

                    var coal = Utility.Instantiate(RM.code.Coal);
                    // The integer Random.Range excludes its upper bound, so the +1 makes
                    // MaxCoalCount reachable. For example, Min 1 and Max 3 give 1, 2 or 3 coal.
                    coal.Amount = UnityEngine.Random.Range(MinCoalCount, MaxCoalCount + 1);
                    if (Global.code.Player.playerStorage.AddItem(coal))
                    {
                        Global.code.uiInventory.Refresh();
                    }
                }
            }
            else
            {
                Global.code.uiCombat.AddHint(FoodNotReadyHint.GetLocalizedString(), Color.red);
            }
        }

        // All peers remove the displayed dish and refresh, whether or not the request passed.
        interaction.RefreshDisplay();
        M_FoodTable.DestroyFood();
    }

    public void AddFireWood()
    {
        if (!CanWoodRequest)
        {
            return;
        }

        // The local inventory is checked before contacting the authority. The plank itself is
        // removed only after the authority accepts it.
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
        // Fuel is capped at MaxFuel. Wood added to a full fire is rejected, and pass false leaves
        // the plank in the player's inventory.
        if (Fuel < MaxFuel)
        {
            Fuel++;
            pass = true;
            // Adding fuel resumes a recipe that was prepared while the fire was empty.
            ChaeakIfStartCooking();
        }

        RPC_ConsumeItem(playerRef, pass);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConsumeItem(PlayerRef playerRef, bool pass)
    {
        if (playerRef == Runner.LocalPlayer)
        {
            if (pass)
            {
                PlayAudioAtPos.PlayClipAt(Global.code.Player.sndAddFireWood[UnityEngine.Random.Range(0, Global.code.Player.sndAddFireWood.Length)], this.transform.position, 1f, 1f, 5f, 15, 2);
                Global.code.Player.ConsumeItem(RM.code.WoodPlank.ItemID, 1);
            }
            // Re-enabled whether or not the wood was accepted, so the player can try again.
            CanWoodRequest = true;
        }
    }

    [Networked(OnChanged = nameof(FuelChanged))]
    public int Fuel { get; set; }
    private static void FuelChanged(Changed<Campfire> changed)
    {
        // Fire shows only if there is fuel and cooking is on. Gaining fuel while idle leaves the
        // fire off, and IsWorkingChanged also toggles it.
        if (changed.Behaviour.Fuel <= 0)
        {
            changed.Behaviour.fire.SetActive(false);
        }
        else
        {
            if (changed.Behaviour.IsCooking)
            {
                changed.Behaviour.fire.SetActive(true);
            }
        }

        changed.Behaviour.ChangeWoodModelsCount();

        changed.Behaviour.interaction.RefreshDisplay();
    }

    /// <summary>
    /// Woods[i] is shown when Fuel is greater than i. For example, Fuel 2 shows Woods[0] and
    /// Woods[1] and hides the rest.
    /// </summary>
    private void ChangeWoodModelsCount()
    {
        for (int i = 0; i < Woods.Count; i++)
        {
            Woods[i].SetActive(Fuel > i);
        }
    }

    private void ChaeakIfStartCooking()
    {
        // Called on the authority from RPC_AddWood. It restarts cooking only for a recipe that is
        // prepared and not already cooking.
        if (Prepared && (!IsCooking))
        {
            RPC_StartCooking(true);
        }
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_StartCooking(bool cooking)
    {
        IsCooking = cooking;
    }

    [Networked(OnChanged = nameof(IsCookingChanged))]
    public bool IsCooking { get; set; }
    private static void IsCookingChanged(Changed<Campfire> changed)
    {
        changed.Behaviour.interaction.RefreshDisplay();
    }

    [Networked(OnChanged = nameof(IsWorkingChanged))]
    public bool IsWorking { get; set; }
    /// <summary>
    /// IsWorking changes in CS whenever cooking and fuel are both present or one of them is lost,
    /// and this callback mirrors that on the fire object on every peer.
    /// </summary>
    private static void IsWorkingChanged(Changed<Campfire> changed)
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

    [Networked(OnChanged = nameof(IsFinishedChanged))]
    public bool IsFinished { get; set; }
    private static void IsFinishedChanged(Changed<Campfire> changed)
    {
        changed.Behaviour.M_FoodTable.RefreshInteractionDisplay();
        changed.Behaviour.interaction.RefreshDisplay();
    }

    [Networked(OnChanged = nameof(PreparedChanged))]
    public bool Prepared { get; set; }
    /// <summary>
    /// The lid opens while a recipe is prepared and closes when the dish finishes or is taken.
    /// IsSenior picks which of the two animation sets plays.
    /// </summary>
    private static void PreparedChanged(Changed<Campfire> changed)
    {
        if (changed.Behaviour.Prepared)
        {
            if (changed.Behaviour.IsSenior)
            {
                changed.Behaviour.Lid.Play("GLidUp");
            }
            else
            {
                changed.Behaviour.Lid.Play("CLidUp");
            }
        }
        else
        {
            if (changed.Behaviour.IsSenior)
            {
                changed.Behaviour.Lid.Play("GLidDown");
            }
            else
            {
                changed.Behaviour.Lid.Play("CLidDown");
            }
        }

        changed.Behaviour.interaction.RefreshDisplay();
    }

    //NetworkStuff End==============================

    private void GenerateFinalFood(int foodId)
    {
        // The item prefab is copied and stripped of its physics, pickup, interaction, crafting,
        // outline and animator parts, so the table shows a static model that cannot be picked up.
        if (RM.code.ItemDictionary.TryGetValue(foodId, out var item))
        {
            Transform food = item.transform;
            food = Utility.Instantiate(food);

            if (food.GetComponent<Rigidbody>())
            {
                food.GetComponent<Rigidbody>().isKinematic = true;
            }
            if (food.GetComponent<Collider>())
            {
                food.GetComponent<Collider>().enabled = false;
            }
            if (food.GetComponent<Item>())
            {
                Destroy(food.GetComponent<Item>());
            }
            if (food.GetComponent<Interaction>())
            {
                Destroy(food.GetComponent<Interaction>());
            }
            if (food.GetComponent<Craftable>())
            {
                Destroy(food.GetComponent<Craftable>());
            }
            if (food.GetComponent<Outline>())
            {
                Destroy(food.GetComponent<Outline>());
            }
            if (food.GetComponent<Animator>())
            {
                Destroy(food.GetComponent<Animator>());
            }

            M_FoodTable.CreateFood(food);
        }
        else
        {
            // An unknown ID leaves the food table empty and logs an error instead of throwing.
            BrideBexLogger.LogError(this, $"食物ID{foodId}不存在");
        }
    }

    public void LoadCampfire(CampfireData campfireData)
    {
        // Assigning the networked properties fires their OnChanged callbacks, so visuals follow
        // the loaded state.
        Fuel = campfireData.Fuel;
        ItemInProduction = campfireData.ItemInProduction;
        ProductionTimer = campfireData.ProductionTimer;
        MaxProductionTimer = campfireData.MaxProductionTimer;
        IsCooking = campfireData.IsCooking;
        IsFinished = campfireData.IsFinished;
        Prepared = campfireData.Prepared;
        IsWorking = campfireData.IsWorking;

        // Any saved dish, even one that was still cooking, is completed at once and placed on the
        // table, with no cook time left to run.
        if (ItemInProduction > 0)
        {
            GetFinalFood();
        }
    }

    public CampfireData GetCampfireData(int _buildingID)
    {
        // The same CampfireData instance is reused, so each call overwrites the object returned by
        // the previous call.
        m_CampfireData.SetCampfireData(_buildingID, this);
        return m_CampfireData;
    }
}
