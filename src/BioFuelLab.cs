/*
 * Runs a networked fuel lab in which players add wood and chemical ingredient by sending requests
 * to the state authority. Only the authority runs a once-per-second loop that burns wood, turns
 * ingredient into fuel and sets the processing flag. The four Networked amounts are the shared
 * state, and their change callbacks update the visuals on every peer: fire, drip particles,
 * ingredient plane, wood models, dial and the oil barrel. Each add request locks that resource on
 * the requesting client until the authority's reply says whether the item was accepted and should
 * leave that player's inventory. Save data is copied out to and back in from BioFuelLabData.
 */
using System;
using Fusion;
using UnityEngine;

public class BioFuelLab : NetworkBehaviour, IAddWood
{
    /// <summary>
    /// Counted in calls of CS, which runs once per second, so with 1 every call that passes the
    /// checks makes one fuel.
    /// </summary>
    [Tooltip("产生油和消耗化学原料的时间间隔")]
    public float productionTimeInterval = 1f;
    [Tooltip("化学原料每一次转化的消耗量")]
    public int IngredientConsumptionPerProduction = 1;
    [Tooltip("化学原料的最大数目")] 
    public int IngredientCapacity = 10;
    [Tooltip("木材的最大数目")] 
    public int woodCapacity = 10;
    /// <summary>
    /// Also counted in CS calls while processing: 60 means one wood unit per 60 seconds of
    /// processing.
    /// </summary>
    [Tooltip("一根木材的消耗时间")] 
    public float woodBurnDuration = 60f; 
    /// <summary>
    /// fuelCapacity is the upper bound for FuelAmount and the divisor of the dial and barrel fill
    /// ratios.
    /// </summary>
    [Header("经常需要调整的参数")]
    [Tooltip("可以生成的最大燃油数目")] 
    public float fuelCapacity;
    public Transform IngredientPlane;
    

    /// <summary>
    /// Null when the interaction's indicator is not a BioFuelLabIndicator, which makes
    /// OnWoodAmountChanged skip its display refresh.
    /// </summary>
    BioFuelLabIndicator _indicator => interaction.InteractionIndicator as BioFuelLabIndicator;
    [Space(25f)]
    [Header("其他")]
    WireComponent M_WireComponent;
    [SerializeField] private Interaction interaction;
    public Transform addWoodModelRoot;
    public GameObject FireObj;
    public Transform WaterMeter;
    public ParticleSystem WaterDrop;
    public OilBarrel M_OilBarrel;
    /// <summary>
    /// Each direct child of addWoodModelRoot, in hierarchy order, stands for one wood unit, and
    /// ChangeWoodModelsCount shows the first WoodAmount of them; both request locks start open.
    /// </summary>
    private void Awake() 
    {
        if(addWoodModelRoot)
        {
            foreach (Transform item in addWoodModelRoot)
            {
                _addWoodModels.Add(item.gameObject);
            }
        }
        M_WireComponent = GetComponent<WireComponent>();
        CanWoodRequest = true;
        CanIngredientRequest = true;
    }

    public override void Spawned()
    {
        // Only the state authority zeroes the counters and schedules CS every second after a
        // one-second delay, so production and burning run on that peer alone and the others only
        // see replicated values.
        if(Object.HasStateAuthority)
        {
            IngredientAmount = 0f;
            WoodAmount = 0;
            FuelAmount = 0f; 
            IsProcessing = false; 
            InvokeRepeating("CS",1f,1f);
        }

        // Runs on every peer so the fire object matches the current IsProcessing at spawn.
        FireObj.SetActive(IsProcessing);
    }
    /// <summary>
    /// Production runs before consumption so CalculateWoodConsumption sees the IsProcessing value
    /// decided in this same tick.
    /// </summary>
    public void CS()
    {
        CalculateFuelProduction();
        CalculateWoodConsumption();
    }
    /// <summary>
    /// Clears IsProcessing and returns when there is no wood, too little ingredient for one
    /// conversion, or a full fuel store; otherwise it sets the flag and counts ticks up to
    /// productionTimeInterval. It then trades IngredientConsumptionPerProduction ingredient for one
    /// fuel. Example with interval 2, ingredient 3 and consumption 1: the first tick only raises
    /// the timer to 1, and the second resets it, leaving ingredient 2 and one more fuel.
    /// </summary>
    private void CalculateFuelProduction()
    {
        //木头不够燃烧
        if (WoodAmount <= 0)
        {
            if(IsProcessing)
            {
                IsProcessing = false;
            }
            return;
        }

        //没有化学物质
        if (IngredientAmount < IngredientConsumptionPerProduction)
        {
            if(IsProcessing)
            {
                IsProcessing = false;
            }
            
            return;
        }

        // 如果当前燃油量已经到达最大容量
        if (FuelAmount >= fuelCapacity)
        {
            if(IsProcessing)
            {
                IsProcessing = false;
            }

            return;
        }  

        if(!IsProcessing)
        {
            IsProcessing = true;
        }

        // The timer is not reset when a check above fails, so ticks counted before a stall carry
        // over.
        _productionTimer++;
        if (_productionTimer < productionTimeInterval)
        {
            return;
        }

        _productionTimer = 0;

        IngredientAmount -= IngredientConsumptionPerProduction;
        // fuelCapacity is a float, so with fuel 4 and capacity 4.5 the check passes, fuel becomes
        // 5 and the cap brings it back to 4.5.
        FuelAmount += 1;
        //如果当前燃油量大于最大容量，那么只取最大容量 
        if (FuelAmount > fuelCapacity)
        {
            FuelAmount = fuelCapacity;
        }

        
        if(IngredientAmount < 0f)
        {
            IngredientAmount = 0f;
        }
       
    }
    /// <summary>
    /// Burns only while IsProcessing, which the production step has just set for this tick; with
    /// woodBurnDuration 60 one unit goes every 60 ticks. The timer keeps its count while idle, so
    /// burning resumes partway through a unit, and processing needs at least one wood, so the
    /// decrement stops at zero.
    /// </summary>
    private void CalculateWoodConsumption()
    {
        if (!IsProcessing) return;

        _woodBurnTimer++;
        if (_woodBurnTimer < woodBurnDuration)
        {
            return;
        }

        WoodAmount--;
        _woodBurnTimer = 0f;
    }



    /// <summary>
    /// Networked state written by the state authority; each OnChanged callback updates that peer's
    /// visuals from the new value.
    /// </summary>
    [Networked(OnChanged = nameof(OnIsProcessingChanged))] 
    [SerializeField]public bool IsProcessing { get; set; }  // 是否正在产生油

    [Networked(OnChanged = nameof(OnWoodAmountChanged))] 
    [SerializeField] public int WoodAmount { get; set; }  // 木头数量


    [Networked(OnChanged = nameof(OnFuelAmountChanged))]
    [SerializeField]public float FuelAmount { get; set; }  // 生成的油数目

    [Networked(OnChanged = nameof(OnIngredientAmountChanged))]
    [SerializeField]public float IngredientAmount { get; set; }  // 化学物质数量


    /// <summary>
    /// Shows the fire and plays the drip particles while processing, and hides and stops them
    /// otherwise.
    /// </summary>
    static void OnIsProcessingChanged(Changed<BioFuelLab> changed)
    {
        changed.Behaviour.FireObj.SetActive(changed.Behaviour.IsProcessing);
        if(changed.Behaviour.IsProcessing)
        {
            //启动粒子系统
            changed.Behaviour.WaterDrop.Play();
        }
        else
        {
            //关闭粒子系统
            changed.Behaviour.WaterDrop.Stop();
        }
    }
    static void OnFuelAmountChanged(Changed<BioFuelLab> changed)
    {
        // The dial angle is 145 - 273 * fill ratio, passed through CheckAngle: empty gives 145,
        // half of capacity gives 8.5 and full gives -128.
        changed.Behaviour.WaterMeter.localEulerAngles = new Vector3(changed.Behaviour.CheckAngle(145 - (273* (changed.Behaviour.FuelAmount / changed.Behaviour.fuelCapacity))),0,0);

        // Lets the barrel move its fuel plane and refresh its prompt from the same new value.
        changed.Behaviour.M_OilBarrel.OnFuelAmountChanged();

    }
    /// <summary>
    /// Client-side lock that is cleared when an ingredient request is sent and set again only by
    /// the RPC_ConsumeItemEvent reply, so one player never has two ingredient requests in flight.
    /// </summary>
    private bool CanIngredientRequest;
    public void AddIngredient()
    {
        if (!CanIngredientRequest) return;

        // Checks only the local inventory; the item is removed later, and only if the authority
        // accepted it.
        if(Global.code.Player.GetItemAmountByID(RM.code.ChemicalSubstance.ItemID) <= 0)
        {
            
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString()  + RM.code.ChemicalSubstance.DisplayName,Color.red);
            return;
        }

        CanIngredientRequest = false;

        RPC_AddItem(Runner.LocalPlayer,RM.code.ChemicalSubstance.ItemID);
    }

    private float waterValue;
    static void OnIngredientAmountChanged(Changed<BioFuelLab> changed)
    {   
        changed.Behaviour.interaction.RefreshDisplay();

        // Fill ratio of ingredient to IngredientCapacity; for example, 5 of 10 gives 0.5.
        changed.Behaviour.waterValue = changed.Behaviour.IngredientAmount / changed.Behaviour.IngredientCapacity;
        
        changed.Behaviour.IngredientPlane.localPosition = new Vector3(0,changed.Behaviour.waterValue,0);

        // The ratio is scaled by 0.6, so 10 of 10 puts the plane at height 0.6 and 5 of 10 at 0.3.
        var value = changed.Behaviour.waterValue * 0.6f;

        changed.Behaviour.IngredientPlane.localPosition = new Vector3(0,value,0);

        // The plane is hidden at zero or below.
        changed.Behaviour.IngredientPlane.gameObject.SetActive(changed.Behaviour.IngredientAmount > 0 ? true:false);

        // Only the state authority clamps a negative amount back to zero, since it owns the value.
        if(changed.Behaviour.Object.HasStateAuthority)
        {
            if(changed.Behaviour.IngredientAmount <= 0f)
            {
                changed.Behaviour.IngredientAmount = 0f;
            }
        }
    }

    /// <summary>
    /// Follows the same request pattern as AddIngredient with its own lock, so a wood request and
    /// an ingredient request can be in flight at once.
    /// </summary>
    public void AddWood()
    {   
        

        if (!CanWoodRequest) return;

        if(Global.code.Player.GetItemAmountByID(RM.code.WoodPlank.ItemID) <= 0)
        {
           
            Global.code.uiCombat.AddHint( Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.WoodPlank.DisplayName , Color.red);
            return;
        }
        CanWoodRequest = false;

        RPC_AddItem(Runner.LocalPlayer,RM.code.WoodPlank.ItemID);
    }
    

    static void OnWoodAmountChanged(Changed<BioFuelLab> changed)
    {
        if(changed.Behaviour._indicator)
        {
            changed.Behaviour.interaction.RefreshDisplay();
        }
        changed.Behaviour.ChangeWoodModelsCount();
    }

    private void ChangeWoodModelsCount()
    {
        // Model i is shown when WoodAmount exceeds i: with 3 wood, models 0 to 2 show and the rest
        // hide.
        for (int i = 0; i < _addWoodModels.Count; i++)
        {
            _addWoodModels[i].SetActive(WoodAmount > i);
        }

    }
    /// <summary>
    /// Runs on the state authority and adds one unit when below capacity. It always answers with
    /// RPC_ConsumeItemEvent, sending pass false for a full store or for any item id that is neither
    /// wood nor ingredient, so the requester's lock is reopened.
    /// </summary>
    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_AddItem(PlayerRef playerRef,int itemId)
    {

        bool pass = false;
        if(itemId == RM.code.WoodPlank.ItemID)
        {
            if(WoodAmount < woodCapacity)
            {
                WoodAmount ++;

                pass = true;
            }
            else 
            {
                pass = false;
            }
        }
        else if(itemId == RM.code.ChemicalSubstance.ItemID)
        {
            // Ingredient is added in whole units although it is stored as a float.
            if(IngredientAmount < IngredientCapacity)
            {
                IngredientAmount ++;

                pass = true;
            }
            else 
            {
                pass = false;
            }
        }
        
        RPC_ConsumeItemEvent(playerRef, itemId, pass);

    }

    /// <summary>
    /// Reaches every peer, but only the requesting player acts on it. On pass that player plays a
    /// sound and removes one item from its own inventory, and in every case the matching lock
    /// reopens. Any item id other than wood takes the ingredient branch.
    /// </summary>
    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All)]
    public void RPC_ConsumeItemEvent(PlayerRef playerRef,int itemID,bool pass)
    {
        

        if(playerRef == Runner.LocalPlayer)
        {
            
            if(itemID == RM.code.WoodPlank.ItemID)
            {
                if(pass)
                {
                    PlayAudioAtPos.PlayClipAt(Global.code.Player.sndAddFireWood[UnityEngine.Random.Range(0,Global.code.Player.sndAddFireWood.Length)],transform.position);

                    Global.code.Player.ConsumeItem(RM.code.WoodPlank.ItemID);
                }

                CanWoodRequest = true;
            }
            else
            {
                if(pass)
                {
                    PlayAudioAtPos.PlayClipAt(sndAddOil,transform.position);

                    Global.code.Player.ConsumeItem(RM.code.ChemicalSubstance.ItemID);
                }

                CanIngredientRequest = true;
            }

           
        }
    }
    public AudioClip sndAddOil;

    /// <summary>
    /// Has no client-side lock, so each call sends a request; the authority's FuelAmount &gt; 0
    /// check is the only limit.
    /// </summary>
    public void TakeFuel()
    {
            RPC_TakeFuel(Runner.LocalPlayer);

    }
    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_TakeFuel(PlayerRef playerRef)
    {

        // Takes one fuel unit when any is left and tells every peer whether it worked.
        bool pass = false;
        if(FuelAmount > 0)
        {
            pass = true;

            FuelAmount --;
        }
        RPC_ConfirmTakeFuel(playerRef,pass);
    }

    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All)]
    public void RPC_ConfirmTakeFuel(PlayerRef playerRef,bool pass)
    {
        

        // Only the requesting player gets a bottle, made as a fresh copy of the fuel bottle from
        // the item dictionary and added to its storage. The inventory UI refreshes only if AddItem
        // accepts the bottle, while the loot sound plays either way.
        if(pass && playerRef == Runner.LocalPlayer)
        {
            var bottle = RM.code.ItemDictionary[RM.code.bottleOfFuel.ItemID].transform;

            bottle = Utility.Instantiate(bottle,null);
            if(Global.code.Player.playerStorage.AddItem(bottle))
            {
                Global.code.uiInventory.Refresh();
            }
            
            RM.code.PlayOneShot(RM.code.sndLootCorpse,UnityEngine.Random.Range(0.9f,1.1f));
            
        }
    }

    /// <summary>
    /// Subtracts 360 from values above 180 and returns any other value unchanged; for example, 200
    /// gives -160 and 145 gives 145.
    /// </summary>
    public float CheckAngle(float value)
    {
        var m_value = value - 180;
        if(m_value > 0)
        {
            return m_value - 180;
        }
        else 
        {
            return m_value + 180;
        }
    }

    /// <summary>
    /// 检查是否存在可用的动力源
    /// </summary>
    private bool CheckPowerSource()
    {
        // True only when the first wire connection has a generator that is on; later connections
        // are not checked.
        if (M_WireComponent.connections.Count > 0 && M_WireComponent.connections[0].M_ElectricGenerator && M_WireComponent.connections[0].M_ElectricGenerator.isOn)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// The two timers count CS ticks rather than elapsed seconds, advance only on the state
    /// authority and are not part of the save data.
    /// </summary>
    private bool CanWoodRequest;
    private float _productionTimer;
    private float _woodBurnTimer;

    readonly System.Collections.Generic.List<GameObject> _addWoodModels = new System.Collections.Generic.List<GameObject>();
    /// <summary>
    /// One shared instance is reused by every GetBioFuelLabData call, so each call overwrites what
    /// the previous caller got back.
    /// </summary>
    BioFuelLabData m_BioFuelLabData = new BioFuelLabData();
    public BioFuelLabData GetBioFuelLabData(int buildingID)
    {
        
        m_BioFuelLabData.SetBioFuelLabData(buildingID,this);

        return m_BioFuelLabData;
    }
    /// <summary>
    /// Writes the saved values straight into the networked properties; timers are not saved, so a
    /// loaded lab keeps whatever tick counts this instance already has.
    /// </summary>
    public void LoadBioFuelLab(BioFuelLabData bioFuelLab)
    {
        IsProcessing = bioFuelLab.IsProcessing;
        WoodAmount = bioFuelLab.WoodAmount;
        FuelAmount = bioFuelLab.FuelAmount;
        IngredientAmount = bioFuelLab.IngredientAmount;
    }

    private const string EventWood = "Wood";
    private const string EventFuel = "Fuel";
}
