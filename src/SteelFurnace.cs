/*
 * Runs a networked furnace that players feed with the pfCopperOre item and with coal; once enough
 * ore and at least one coal are in, it processes for a set time while burning coal, then puts
 * pfCopperIngot on a plate to be taken. Each player action is a local inventory check followed by
 * an RPC to the state authority, which updates the networked counts and answers all clients with
 * an RPC that only the requesting player acts on. Change callbacks on the networked properties
 * update child models, the indicator and the interaction display, and on the authority they start
 * or stop processing. SteelFurnaceData copies that state out for saving, and LoadFurnace writes it
 * back.
 */
using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Scripting;

public class SteelFurnace : NetworkBehaviour, IInteractable, IAddWood
{
    [SerializeField]
    private Interaction interaction;

    [SerializeField]
    private Item pfCopperOre;

    [SerializeField]
    private Item pfCopperIngot;

    [SerializeField]
    private Transform addWoodModelRoot;

    /// <summary>
    /// Seconds counted toward burning one coal. It only advances while IsProcessing and is not
    /// cleared when processing stops, so a paused burn picks up where it left off.
    /// </summary>
    private float _woodBurnTimer;

    [SerializeField]
    private Transform addIronIngotModelRoot;

    /// <summary>
    /// Seconds counted toward finishing the current batch. Like the burn timer, it keeps its value
    /// across pauses caused by running out of coal.
    /// </summary>
    private float _itemProcessingTimer;

    [SerializeField]
    private GameObject itemProcessingIndicator;

    /// <summary>
    /// Local gate that is false while an add-coal RPC round trip is pending, so repeated presses
    /// send no duplicate requests. RPC_ConsumeWood sets it back on the requesting client.
    /// </summary>
    public bool CanWoodRequest;

    public bool CanAddMaterial;

    [Networked(OnChanged = nameof(OnWoodAmountChanged))]
    public int CoalAmount { get; set; }

    [Networked(OnChanged = nameof(OnIronIngotAmountChanged))]
    public int IronIngotAmount { get; set; }

    private readonly List<GameObject> _addWoodModels = new List<GameObject>();

    private readonly List<GameObject> _addIronIngotModels = new List<GameObject>();

    /// <summary>
    /// Upper bound on CoalAmount, checked by the authority. With 10, an eleventh add is refused and
    /// the player sees woodMaxHint.
    /// </summary>
    public int woodCapacity = 10;

    [SerializeField]
    private float woodBurnDuration = 60;

    public List<Item> Models = new List<Item>();

    [Networked(OnChanged = nameof(OnItemOnPlateChanged))]
    public int ItemOnPlate { get; set; }

    [Networked(OnChanged = nameof(OnIsProcessingChanged))]
    public bool IsProcessing { get; set; }

    [Networked]
    public bool HasItemToTake { get; set; }

    /// <summary>
    /// Number of added items needed to start processing, and also the cap on IronIngotAmount.
    /// </summary>
    public int IronIngotRequest = 5;

    [SerializeField]
    private float itemProcessingDuration = 60;

    [SerializeField]
    private LocalizedString cannotAddItemHint;

    [SerializeField]
    private LocalizedString woodMaxHint;

    /// <summary>
    /// Collects the direct children of each root so that the number of active children can mirror
    /// the networked counts. Child order decides which models appear first.
    /// </summary>
    private void Awake()
    {
        if (addWoodModelRoot)
        {
            foreach (Transform woodModel in addWoodModelRoot)
            {
                _addWoodModels.Add(woodModel.gameObject);
            }
        }

        if (addIronIngotModelRoot)
        {
            foreach (Transform ironModel in addIronIngotModelRoot)
            {
                _addIronIngotModels.Add(ironModel.gameObject);
            }
        }

        CanWoodRequest = true;
        CanAddMaterial = true;
        CurrentInteractingPlayerConnectionID = null;
    }

    /// <summary>
    /// Only the authority resets the counts. The indicator is then set from the current networked
    /// value, so a client that joins mid-batch shows it.
    /// </summary>
    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            CoalAmount = 0;
            ItemOnPlate = 0;
            IsProcessing = false;
        }

        itemProcessingIndicator.SetActive(IsProcessing);
    }

    [Preserve]
    private static void OnIsProcessingChanged(Changed<SteelFurnace> changed)
    {
        changed.Behaviour.itemProcessingIndicator.SetActive(changed.Behaviour.IsProcessing);
    }

    public override void FixedUpdateNetwork()
    {
        // Burning runs before processing in the same tick. With both durations at 60, a coal is
        // burned in the tick the batch completes.
        CalculateWoodConsumption();
        CalculateItemProcessing();
    }

    /// <summary>
    /// Once itemProcessingDuration is reached it places the ingot, empties the input and marks the
    /// plate takeable. The drop to 0 fires OnIronIngotAmountChanged, which cannot restart
    /// processing because 0 is below IronIngotRequest.
    /// </summary>
    private void CalculateItemProcessing()
    {
        if (IsProcessing == false) return;

        _itemProcessingTimer += Runner.DeltaTime;

        if (_itemProcessingTimer >= itemProcessingDuration)
        {
            _itemProcessingTimer = 0;
            ItemOnPlate = pfCopperIngot.ItemID;
            IronIngotAmount = 0;
            IsProcessing = false;
            HasItemToTake = true;
        }
    }

    private void CalculateWoodConsumption()
    {
        if (IsProcessing == false) return;

        _woodBurnTimer += Runner.DeltaTime;

        if (_woodBurnTimer >= woodBurnDuration)
        {
            // When this reaches 0, OnWoodAmountChanged stops processing. For example, 3 coal at 60
            // seconds each last 180 seconds of processing.
            CoalAmount--;
            _woodBurnTimer = 0;
        }
    }

    /// <summary>
    /// Fills both timers, so the next tick that is processing burns one coal and completes the
    /// batch. If the furnace is idle, the filled timers wait until processing starts.
    /// </summary>
    public void SetTimeDone()
    {
        _woodBurnTimer = woodBurnDuration;
        _itemProcessingTimer = itemProcessingDuration;
    }

    public void Interact()
    {
        // A running batch can't be touched. Otherwise a waiting result is taken first, and only an
        // empty plate accepts another item.
        if (IsProcessing == true) return;

        if (HasItemToTake == false)
        {
            AddMaterial(pfCopperOre.ItemID);
        }
        else
        {
            TakeMaterial();
        }
    }

    public PlayerRef? CurrentInteractingPlayerConnectionID
    {
        get { return null; }
        set { }
    }

    private void AddMaterial(int itemID)
    {
        if (IsProcessing == true) return;
        if (CanAddMaterial == false) return;
        if (Global.code.Player.GetItemAmountByID(itemID) <= 0)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.IronIngot.DisplayName, Color.red);
            return;
        }

        // Blocks further adds until RPC_ConsumeMaterial replies to this client.
        CanAddMaterial = false;
        RPC_AddMaterial(Runner.LocalPlayer, itemID);
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_AddMaterial(PlayerRef playerRef, int itemID)
    {
        bool pass = false;
        if (IronIngotAmount < IronIngotRequest)
        {
            IronIngotAmount++;
            pass = true;
        }

        RPC_ConsumeMaterial(playerRef, itemID, pass);
    }

    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All)]
    private void RPC_ConsumeMaterial(PlayerRef playerRef, int itemID, bool pass)
    {
        //The origin player will execute this but the rest players will not
        if (playerRef == Runner.LocalPlayer)
        {
            // The item leaves the inventory only after the authority has counted it, so a refused
            // add costs nothing.
            if (pass)
            {
                RM.code.PlayOneShot(Global.code.Player.sndAddFood, UnityEngine.Random.Range(0.9f, 1.1f));
                Global.code.Player.ConsumeItem(itemID, 1);
            }
            else
            {
                Global.code.uiCombat.AddHint(cannotAddItemHint.GetLocalizedString(), Color.red);
            }

            Global.code.uiCombat.RefreshQuickSlot();

            CanAddMaterial = true;
        }
    }

    private void TakeMaterial()
    {
        RPC_TakeItem(Runner.LocalPlayer);
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_TakeItem(PlayerRef playerRef)
    {
        bool pass = false;
        int itemID = 0;

        if (HasItemToTake == true && ItemOnPlate > 0)
        {
            itemID = ItemOnPlate;
            pass = true;

            HasItemToTake = false;
            ItemOnPlate = 0;
        }

        RPC_ConfirmTakeItem(playerRef, pass, itemID);
    }

    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All)]
    public void RPC_ConfirmTakeItem(PlayerRef playerRef, bool pass, int itenId)
    {
        if (pass && playerRef == Runner.LocalPlayer)
        {
            // Only the requester creates the item. The inventory UI is refreshed only when AddItem
            // reports success, but the sound plays either way.
            Transform item = Utility.Instantiate(RM.code.ItemDictionary[itenId].transform);

            if (Global.code.Player.playerStorage.AddItem(item, true)) Global.code.uiInventory.Refresh();

            RM.code.PlayOneShot(RM.code.sndLootCorpse, UnityEngine.Random.Range(0.9f, 1.1f));
        }
    }

    [Preserve]
    private static void OnItemOnPlateChanged(Changed<SteelFurnace> changed)
    {
        // The plate shows only models whose ItemID equals ItemOnPlate, so 0 hides every model
        // whose ItemID isn't 0.
        changed.Behaviour.ChangeModel(changed.Behaviour.ItemOnPlate);
        changed.Behaviour.interaction.RefreshDisplay();
    }

    public void AddWood()
    {
        if (CanWoodRequest == false) return;
        if (Global.code.Player.GetItemAmountByID(RM.code.Coal.ItemID) <= 0)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.Coal.DisplayName, Color.red);
            return;
        }

        CanWoodRequest = false;
        RPC_AddWood(Runner.LocalPlayer);
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_AddWood(PlayerRef playerRef)
    {
        bool pass = false;
        // Authority-side check. With capacity 10, a count of 9 becomes 10 and passes, and 10 is
        // refused.
        if (CoalAmount < woodCapacity)
        {
            CoalAmount++;
            pass = true;
        }
        else
        {
            pass = false;
        }

        RPC_ConsumeWood(pass, playerRef);
    }

    [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.All)]
    private void RPC_ConsumeWood(bool pass, PlayerRef playerRef)
    {
        if (playerRef == Runner.LocalPlayer)
        {
            if (pass)
            {
                //play clip
                PlayAudioAtPos.PlayClipAt(Global.code.Player.sndAddFireWood[UnityEngine.Random.Range(0, Global.code.Player.sndAddFireWood.Length)], transform.position, 1f, 1, 5, 15, 2);
                Global.code.Player.ConsumeItem(RM.code.Coal.ItemID, 1);
            }
            else
            {
                Global.code.uiCombat.AddHint(woodMaxHint.GetLocalizedString(), Color.red);
            }

            CanWoodRequest = true;
        }
    }

    [Preserve]
    private static void OnWoodAmountChanged(Changed<SteelFurnace> changed)
    {
        changed.Behaviour.interaction.RefreshDisplay();

        changed.Behaviour.ChangeWoodModelsCount();

        // Every client updates visuals, but only the authority decides whether processing runs.
        if (!changed.Behaviour.Object.HasStateAuthority) return;

        // Clamps a negative count and halts the batch when the coal runs out.
        if (changed.Behaviour.CoalAmount <= 0)
        {
            changed.Behaviour.CoalAmount = 0;
            changed.Behaviour.IsProcessing = false;
            return;
        }

        // Lets coal start a batch that is already waiting, for example when 5 items are in and the
        // first coal arrives.
        if (changed.Behaviour.IronIngotAmount >= changed.Behaviour.IronIngotRequest)
        {
            changed.Behaviour.IsProcessing = true;
        }
    }

    [Preserve]
    private static void OnIronIngotAmountChanged(Changed<SteelFurnace> changed)
    {
        changed.Behaviour.interaction.RefreshDisplay();

        changed.Behaviour.ChangeIronIngotModelsCount();

        if (!changed.Behaviour.Object.HasStateAuthority) return;

        if (changed.Behaviour.CoalAmount <= 0)
        {
            changed.Behaviour.CoalAmount = 0;
            changed.Behaviour.IsProcessing = false;
            return;
        }

        // Starts processing when the last needed item arrives while coal is present.
        if (changed.Behaviour.IronIngotAmount >= changed.Behaviour.IronIngotRequest)
        {
            changed.Behaviour.IsProcessing = true;
        }
    }

    private void ChangeIronIngotModelsCount()
    {
        // Child i is active when the count exceeds i. A count of 3 shows children 0 to 2, and a
        // count above the number of children shows all of them.
        for (int i = 0; i < _addIronIngotModels.Count; i++)
        {
            _addIronIngotModels[i].SetActive(IronIngotAmount > i);
        }
    }

    private void ChangeWoodModelsCount()
    {
        for (int i = 0; i < _addWoodModels.Count; i++)
        {
            _addWoodModels[i].SetActive(CoalAmount > i);
        }
    }

    private void ChangeModel(int id)
    {
        for (int i = 0; i < Models.Count; i++)
        {
            Models[i].gameObject.SetActive(Models[i].ItemID == id);
        }
    }

    /// <summary>
    /// One instance is reused, so each call to GetSteelFurnaceData overwrites the object returned
    /// by earlier calls.
    /// </summary>
    private SteelFurnaceData m_SteelFurnaceData = new SteelFurnaceData();

    public SteelFurnaceData GetSteelFurnaceData(int buildingID)
    {
        m_SteelFurnaceData.SetSteelFurnaceData(buildingID, this);
        return m_SteelFurnaceData;
    }

    public void LoadFurnace(SteelFurnaceData furnace)
    {
        // Each assignment fires the property's change callback, which refreshes models and may
        // start or stop processing.
        CoalAmount = furnace.WoodAmount;
        ItemOnPlate = furnace.ItemOnPlate;
        IsProcessing = furnace.IsProcessing;
        HasItemToTake = furnace.HasItemToTake;
        IronIngotAmount = furnace.IronIngotAmount;
    }

}

/// <summary>
/// Plain save record for one furnace, keyed by BuildingID. WoodAmount holds CoalAmount.
/// </summary>
public class SteelFurnaceData
{
    public int BuildingID;
    public int WoodAmount;
    public int ItemOnPlate;
    public bool IsProcessing;
    public bool HasItemToTake;
    public int IronIngotAmount;

    public void SetSteelFurnaceData(int buildingID, SteelFurnace furnace)
    {
        BuildingID = buildingID;
        WoodAmount = furnace.CoalAmount;
        ItemOnPlate = furnace.ItemOnPlate;
        IsProcessing = furnace.IsProcessing;
        HasItemToTake = furnace.HasItemToTake;
        IronIngotAmount = furnace.IronIngotAmount;
    }

}
