#define ENABLE_LOGS
using Fusion;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine;
using UnityEngine.Scripting;

#if ENABLE_LOGS
using Debug = BrideBexLogger;
#endif
public class Workstation : NetworkBehaviour
{
    public WorkstationType workstationType;
    public Interaction M_Interaction;

    [Networked(OnChanged = nameof(OnLevelChanged))]
    [HideInInspector] public int Level { get; set; }

    [Networked(OnChanged = nameof(OnItemCraftableChanged))]
    [HideInInspector] public int ItemCraftable { get; set; }

    [Networked(OnChanged = nameof(OnIsWorking))]
    [HideInInspector] public bool IsWorking { get; set; }

    [Networked(OnChanged = nameof(OnIsFinished))]
    [HideInInspector] public bool IsFinished { get; set; }

    [Networked]
    [HideInInspector] public bool ControllingUI { get; set; }

    [Networked]
    [HideInInspector] public PlayerRef Controller { get; set; }

    public List<GameObject> Tables = new List<GameObject>();
    public AudioClip LevelUpClip;
    public List<ResearchTableLevelInfo> LevelUpSetting = new List<ResearchTableLevelInfo>();
    [HideInInspector]
    public CampfireDisplay M_Campfire;
    [HideInInspector] public float craftingTime;
    [HideInInspector] public float maxCraftingTime;
    ElectricOvenDisPlay M_ElectricOvenDisPlay;
    BlenderDisplay M_BlenderDisplay;
    CoffeeMachineDisplay M_CoffeeMachineDisplay;

    WorkstationData m_WorkstationData = new WorkstationData();

    public override void Spawned()
    {
        M_Campfire = GetComponent<CampfireDisplay>();
        M_ElectricOvenDisPlay = GetComponent<ElectricOvenDisPlay>();
        M_BlenderDisplay = GetComponent<BlenderDisplay>();
        M_CoffeeMachineDisplay = GetComponent<CoffeeMachineDisplay>();

        if (Object.HasStateAuthority)
        {
            if (workstationType == WorkstationType.researchTable && GlobalDataHelper.IsGlobalDataValid())
            {
                Level = Mainframe.code.M_GlobalData.ResearchLevel;
            }
            else
            {
                Level = 100;
            }

            ItemCraftable = 0;
            IsWorking = false;
            IsFinished = false;
            ControllingUI = false;

            if (workstationType == WorkstationType.researchTable && !WorldScene.code.AllResearchTable.Contains(this))
            {
                WorldScene.code.AllResearchTable.Add(this);
            }

            InvokeRepeating(nameof(CS), 1f, 1f);
        }

        if (workstationType == WorkstationType.researchTable)
        {
            ChangeModle();
        }

        if (M_Campfire)
        {
            M_Campfire.HideFoods();
        }
        if (M_ElectricOvenDisPlay)
        {
            M_ElectricOvenDisPlay.HideFoods();
        }
        if (M_BlenderDisplay)
        {
            M_BlenderDisplay.HideFoods();
        }
        if (M_CoffeeMachineDisplay)
        {
            M_CoffeeMachineDisplay.HideFoods();
        }
    }

    void OnDestroy()
    {
        if (workstationType == WorkstationType.researchTable && WorldScene.code.AllResearchTable.Contains(this))
        {
            WorldScene.code.AllResearchTable.Remove(this);
        }
    }

    public void Interact()
    {
        if (!IsFinished)
        {
            ChangeControllingUI(true);
        }
        else
        {
            TakeWIPItem();
        }
    }

    public void ChangeControllingUI(bool state)
    {
        RPC_ChangeControllingUI(Runner.LocalPlayer, state);
    }


    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RPC_ChangeControllingUI(PlayerRef playerRef, bool state)
    {
        if (!gameObject || !Object)
        {
            return;
        }
        bool pass = false;
        if (state)
        {
            if (M_Campfire)
            {
                if (!ControllingUI && !IsWorking && !M_Campfire.IsReady)
                {
                    pass = true;
                    ControllingUI = state;
                }
            }
            else
            {
                if (!ControllingUI && !IsWorking)
                {
                    pass = true;
                    ControllingUI = state;
                }
            }

            RPC_StartCooing(playerRef, pass);
        }
        else
        {
            ControllingUI = false;
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_StartCooing([RpcTarget] PlayerRef playerRef, bool pass)
    {
        if (pass)
        {
            Global.code.uiWorkstation.Open(this);
        }
        else
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.SomeoneOccupyingHint.GetLocalizedString(), Color.red,-99f);
        }
    }
    public void LevelUp()
    {
        if (LevelUpClip)
        {
            PlayAudioAtPos.PlayClipAt(LevelUpClip, transform.position, 1, 1, 5, 15, 2);
        }

        RPC_LevelUp(Runner.LocalPlayer);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_LevelUp(PlayerRef playerRef)
    {
        if (Level - 1 < LevelUpSetting.Count)
        {
            if (GlobalDataHelper.IsGlobalDataValid())
            {
                Mainframe.code.M_GlobalData.ChangeResearchLevel(Level + 1, playerRef);
            }
        }
    }

    [Preserve]
    static void OnLevelChanged(Changed<Workstation> changed)
    {
        if (changed.Behaviour.workstationType == WorkstationType.researchTable)
        {
            changed.Behaviour.ChangeModle();
        }
        if (Global.code.uiWorkstation.M_Workstation != changed.Behaviour)
        {
            return;
        }
        if (changed.Behaviour.Controller == changed.Behaviour.Runner.LocalPlayer)
        {
            Global.code.uiWorkstation.ChangeShowList(changed.Behaviour.Level);
        }
        else
        {
            if (changed.Behaviour.Level == Global.code.uiWorkstation.CurIndex)
            {
                Global.code.uiWorkstation.ChangeShowList(changed.Behaviour.Level);
            }
        }
    }

    [Preserve]
    static void OnIsWorking(Changed<Workstation> changed)
    {
        if (changed.Behaviour.IsWorking)
        {
            if (changed.Behaviour.M_Campfire)
            {
                changed.Behaviour.M_Campfire.ShowFire();
            }
            if (changed.Behaviour.M_ElectricOvenDisPlay)
            {
                changed.Behaviour.M_ElectricOvenDisPlay.Display(true, changed.Behaviour.ItemCraftable);
            }
            if (changed.Behaviour.M_BlenderDisplay)
            {
                changed.Behaviour.M_BlenderDisplay.Display(true, changed.Behaviour.ItemCraftable);
            }
            if (changed.Behaviour.M_CoffeeMachineDisplay)
            {
                changed.Behaviour.M_CoffeeMachineDisplay.Display(true);
            }
        }
        changed.Behaviour.M_Interaction.RefreshDisplay();
    }

    [Preserve]
    static void OnIsFinished(Changed<Workstation> changed)
    {
        if (changed.Behaviour.IsFinished)
        {
            if (changed.Behaviour.M_Campfire)
            {
                changed.Behaviour.M_Campfire.SetIsReady(false);
            }
            if (changed.Behaviour.M_ElectricOvenDisPlay)
            {
                changed.Behaviour.M_ElectricOvenDisPlay.Display(false, changed.Behaviour.ItemCraftable);
            }
            if (changed.Behaviour.M_BlenderDisplay)
            {
                changed.Behaviour.M_BlenderDisplay.Display(false, changed.Behaviour.ItemCraftable);
            }
            if (changed.Behaviour.M_CoffeeMachineDisplay)
            {
                changed.Behaviour.M_CoffeeMachineDisplay.Display(false);
            }
        }
        changed.Behaviour.M_Interaction.RefreshDisplay();
    }

    [Preserve]
    static void OnItemCraftableChanged(Changed<Workstation> changed)
    {
        if (changed.Behaviour.M_Campfire)
        {
            changed.Behaviour.M_Campfire.ShowFoodModel(changed.Behaviour.ItemCraftable);
        }
    }

    void ChangeModle()
    {
        for (int i = 0; i < Tables.Count; i++)
        {
            if (Tables[i])
            {
                Tables[i].SetActive((Level - 1) == i);
            }
        }
    }

    public void SetCraftableItem(int itemId, float time)
    {
        RPC_SetCraftableItem(itemId, time);
        Global.code.uiWorkstation.Close(false);
    }
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_SetCraftableItem(int itemId, float time)
    {
        if (Object.HasStateAuthority)
        {
            ItemCraftable = itemId;
            maxCraftingTime = time;
            craftingTime = 0;
            if (M_Campfire)
            {
                IsWorking = M_Campfire.HasFuel();
                M_Campfire.SetIsReady(true);
            }
            else
            {
                IsWorking = true;
            }
        }
    }

    public void CS()
    {
        if (!Object.HasStateAuthority)
        {
            return;
        }
        if (M_Campfire)
        {
            if (!M_Campfire.HasFuel())
            {
                IsWorking = false;
                return;
            }
            else
            {
                if (M_Campfire.IsReady && !IsWorking)
                {
                    IsWorking = true;
                }
            }
        }
        if (IsWorking)
        {
            craftingTime++;
            if (craftingTime >= maxCraftingTime)
            {
                IsWorking = false;
                IsFinished = true;
                craftingTime = 0;
            }
        }
    }

    public void SetTimeDone()
    {
        craftingTime = maxCraftingTime;
    }

    public void TakeWIPItem()
    {
        RPC_TakeItem(Runner.LocalPlayer);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_TakeItem(PlayerRef playerRef)
    {
        bool pass = false;
        int itemID = 0;
        if (!IsFinished)
        {
            pass = false;
        }
        else
        {
            IsFinished = false;
            itemID = ItemCraftable;
            ItemCraftable = 0;
            pass = true;
        }
        RPC_ConfirmTakeItemEvent(playerRef, itemID, pass);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConfirmTakeItemEvent(PlayerRef playerRef, int itemId, bool pass)
    {
        if (pass && playerRef == Runner.LocalPlayer)
        {
            if (RM.code.ItemDictionary.TryGetValue(itemId, out Item itemTemplate))
            {
                Item itemSpawned = Utility.Instantiate<Item>(itemTemplate);
                Global.code.Player.playerStorage.AddItem(itemSpawned, true);
                RM.code.PlayOneShot(RM.code.sndLootCorpse, UnityEngine.Random.Range(0.9f, 1.1f));
                if (M_Campfire)
                {
                    if (M_Campfire.MinCoalCount == 0 && M_Campfire.MaxCoalCount == 0)
                    {
                        return;
                    }
                    Item coal = Utility.Instantiate<Item>(RM.code.Coal);
                    coal.Amount = UnityEngine.Random.Range(M_Campfire.MinCoalCount, M_Campfire.MaxCoalCount + 1);
                    if (Global.code.Player.playerStorage.AddItem(coal, true))
                    {
                        Global.code.uiInventory.Refresh();
                    }
                }
            }
            else
            {
                Debug.LogError(this, $" 物品ID{itemId}不存在");
            }
        }

        if (M_Campfire)
        {
            M_Campfire.HideFoods();
        }
        if (M_ElectricOvenDisPlay)
        {
            M_ElectricOvenDisPlay.HideFoods();
        }
        if (M_BlenderDisplay)
        {
            M_BlenderDisplay.HideFoods();
        }
        if (M_CoffeeMachineDisplay)
        {
            M_CoffeeMachineDisplay.HideFoods();
        }
    }

    public bool CraftItem(Transform craftItem)
    {
        if (!Object)
        {
            return false;
        }
        if (IsWorking)
        {
            return false;
        }
        if (IsFinished)
        {
            return false;
        }

        var _Craftable = craftItem.GetComponent<Craftable>();
        var _Item = craftItem.GetComponent<Item>();

        if (_Craftable.NeedTime > 0)
        {
            foreach (CraftingItemRequirement i in _Craftable.itemRequirements)
            {
                Global.code.Player.ConsumeItem(i.item.GetComponent<Item>().ItemID, i.amount);

                if (i.item.TryGetComponent(out Food tempFood))
                {
                    if (tempFood.itemReceivedAfterEat)
                    {
                        if (UnityEngine.Random.Range(0, 100) < tempFood.itemReceiveChance)
                        {
                            Transform newItem = Utility.Instantiate(tempFood.itemReceivedAfterEat, null);
                            Global.code.Player.playerStorage.AddItem(newItem, true);
                        }
                    }
                }
            }
            RM.code.PlayOneShot(RM.code.sndCraftedItem, 1);
            SetCraftableItem(_Item.ItemID, _Craftable.NeedTime);

        }
        else
        {
            Transform itemObj = Utility.Instantiate(_Item.transform, null);
            Item craftedItem = itemObj.GetComponent<Item>();
            if (craftedItem.craftAmount > 0)
            {
                craftedItem.Amount = craftedItem.craftAmount;
            }
            if (!Global.code.Player.playerStorage.AddItem(itemObj, true))
            {
                Global.code.Player.quickSlotStorage.AddItem(itemObj, true);
            }

            foreach (CraftingItemRequirement i in _Craftable.itemRequirements)
            {
                Global.code.Player.ConsumeItem(i.item.GetComponent<Item>().ItemID, i.amount);
            }
            RM.code.PlayOneShot(RM.code.sndCraftedItem, 1);
        }
        Global.code.EventChannelManager.CraftItemEventChannel.Raise(_Item);
        Global.code.uiCombat.RemoveWishlistByName(craftItem.gameObject);
        return true;
    }

    public void ResearchItem(Transform craftItem)
    {
        if (!GlobalDataHelper.IsGlobalDataValid())
        {
            return;
        }

        Item outPut_Item = craftItem.GetComponent<Item>();
        BuildingPiece outPut_BuildingPiece = craftItem.GetComponent<BuildingPiece>();
        var _Craftable = craftItem.GetComponent<Craftable>();

        if (outPut_BuildingPiece)
        {
            Mainframe.code.M_GlobalData.AddUnlockItem(outPut_BuildingPiece.BuildingID);
            Global.code.uiCombat.AddBlueprintHint(null, outPut_BuildingPiece);
        }
        else if (outPut_Item)
        {
            Mainframe.code.M_GlobalData.AddUnlockItem(outPut_Item.ItemID);
            Global.code.uiCombat.AddBlueprintHint(outPut_Item);
        }
        foreach (CraftingItemRequirement i in _Craftable.Debris)
        {
            if (i.item == null) continue;
            Global.code.Player.ConsumeItem(i.item.GetComponent<Item>().ItemID, i.amount);
        }
        Global.code.uiCombat.RemoveWishlistByName(craftItem.gameObject);
    }

    public WorkstationData GetWorkstationData(int _BuildingID)
    {
        m_WorkstationData.SetWorkstationData(_BuildingID, this);
        return m_WorkstationData;
    }
    public void LoadWorkstation(WorkstationData workstationData)
    {
        if (M_Campfire)
        {
            M_Campfire.Fuel = workstationData.FuelAmount;
            M_Campfire.ConsumeFuelTimer = workstationData.ConsumeFuelTimer;
            M_Campfire.IsReady = workstationData.IsReady;
        }
        if (workstationType == WorkstationType.researchTable)
        {
            Level = workstationData.Level;
        }
        ItemCraftable = workstationData.ItemCraftable;
        IsWorking = workstationData.IsWorking;
        IsFinished = workstationData.IsFinished;
        craftingTime = workstationData.craftingTime;
        maxCraftingTime = workstationData.maxCraftingTime;
        ControllingUI = false;
    }
}
