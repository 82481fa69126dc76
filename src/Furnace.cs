/*
 * Runs a networked furnace that burns wood planks to turn copper or iron ore into ingots. A client
 * sends each request (add wood, place ore, take item) as an RPC to the state authority. The
 * authority checks it, changes the networked properties, and broadcasts a reply; only the
 * requesting player acts on that reply by consuming items, playing sounds or showing hints, and
 * then lifting its local request guard. Change callbacks update models and the indicator, and on
 * the authority they start or stop processing, which a once-per-second tick advances. FurnaceData
 * copies the four networked values for saving, and LoadFurnace writes them back.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization;
using Vector3 = UnityEngine.Vector3;

public class Furnace : NetworkBehaviour, IInteractable, IAddWood, IItemSelectable
{
    /// <summary>
    /// Null when the interaction's indicator is not the furnace type, so every caller checks it
    /// before use.
    /// </summary>
    private InteractableIndicatorFurnace InteractableIndicatorFurnace => interaction.InteractionIndicator as InteractableIndicatorFurnace;
    
    [SerializeField] private Interaction interaction;
    /// <summary>
    /// MinCoalCount and MaxCoalCount form an inclusive range of bonus coal given with each item
    /// taken; setting both to zero gives no coal.
    /// </summary>
    [Tooltip("得到最少的木炭数目")] public int MinCoalCount = 0;
    [Tooltip("得到最多的木炭数目")] public int MaxCoalCount = 3;
    [SerializeField] private Item pfCopperOre;
    [SerializeField] private Item pfCopperIngot;
    [SerializeField] private Item pfIronOre;
    [SerializeField] private Item pfIronIngot;
    [SerializeField] private Transform addWoodModelRoot;
    /// <summary>
    /// Both timers count CS ticks, one per second, and are only advanced on the state authority;
    /// they are not networked.
    /// </summary>
    private float _woodBurnTimer;
    private float _itemProcessingTimer;
    [SerializeField] private GameObject itemProcessingIndicator;
    /// <summary>
    /// These are local guards that block a second request until the authority's reply RPC returns
    /// to this player.
    /// </summary>
    public bool CanWoodRequest = false;
    public bool CanAddMaterial = false;

    [SerializeField] [Networked(OnChanged = nameof(OnWoodAmountChanged))]
    public int WoodAmount { get; set; }

    [Networked(OnChanged = nameof(OnItemOnPlateChanged))]
    [SerializeField] public int ItemOnPlate { get; set; }

    [Networked(OnChanged = nameof(OnIsProcessingChanged))]
    [SerializeField] public bool IsProcessing { get; set; }

    [Networked(OnChanged = nameof(OnHasItemToTakeChanged))]
    [SerializeField] public bool HasItemToTake { get; set; }

    public List<Item> Models = new List<Item>();

    [SerializeField] private LocalizedString cannotAddItemHint;
    [SerializeField] private LocalizedString woodMaxHint;
    private readonly List<GameObject> _addWoodModels = new List<GameObject>();
    /// <summary>
    /// The authority checks this limit in RPC_AddWood, not the client.
    /// </summary>
    public int woodCapacity = 10;
    /// <summary>
    /// This is the number of CS ticks (seconds) one unit of wood lasts while processing.
    /// </summary>
    [SerializeField] private float woodBurnDuration = 60f;
    [SerializeField] private float itemProcessingDuration = 60f;

    private void Awake()
    {
        if (addWoodModelRoot)
        {
            // Children are taken in hierarchy order, which decides which log models appear first
            // as wood is added.
            foreach (Transform child in addWoodModelRoot)
            {
                _addWoodModels.Add(child.gameObject);
            }
        }

        CanWoodRequest = true;
        CanAddMaterial = true;
        // The property ignores assignments and always reads null.
        CurrentInteractingPlayerConnectionID = null;
    }

    /// <summary>
    /// A single instance is reused, so each GetFurnaceData call overwrites the snapshot returned by
    /// the previous call.
    /// </summary>
    private FurnaceData m_FurnaceData = new FurnaceData();

    public FurnaceData GetFurnaceData(int buildingID)
    {
        m_FurnaceData.SetFurnaceData(buildingID, this);
        return m_FurnaceData;
    }

    /// <summary>
    /// Spawned resets these values on the authority, so loading must happen after Spawned to
    /// persist.
    /// </summary>
    public void LoadFurnace(FurnaceData furnace)
    {
        WoodAmount = furnace.WoodAmount;
        ItemOnPlate = furnace.ItemOnPlate;
        IsProcessing = furnace.IsProcessing;
        HasItemToTake = furnace.HasItemToTake;
    }

    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            // HasItemToTake is not reset here.
            WoodAmount = 0;
            ItemOnPlate = 0;
            IsProcessing = false;
            // Only the authority ticks; each call adds 1 to the timers, so the durations are
            // measured in seconds.
            InvokeRepeating(nameof(CS), 1f, 1f);
        }

        // This sets the indicator from the current value; after that, OnIsProcessingChanged keeps
        // it in step.
        itemProcessingIndicator.SetActive(IsProcessing);
    }

    private static void OnIsProcessingChanged(Changed<Furnace> changed)
    {
        changed.Behaviour.itemProcessingIndicator.SetActive(changed.Behaviour.IsProcessing);
    }

    public void CS()
    {
        CalculateWoodConsumption();
        CalculateItemProcessing();
    }

    private void CalculateItemProcessing()
    {
        if (!IsProcessing) return;
        _itemProcessingTimer++;
        // Example: with a duration of 60, the ore finishes on the 60th processing tick. If
        // processing pauses because wood runs out, the timer keeps its count and resumes from
        // there.
        if (_itemProcessingTimer >= itemProcessingDuration)
        {
            _itemProcessingTimer = 0;
            // Any other item on the plate is left unchanged but is still marked as ready to take.
            if (ItemOnPlate == pfCopperOre.ItemID)
            {
                ItemOnPlate = pfCopperIngot.ItemID;
            }
            else if (ItemOnPlate == pfIronOre.ItemID)
            {
                ItemOnPlate = pfIronIngot.ItemID;
            }

            // Setting HasItemToTake switches Interact from placing to taking.
            IsProcessing = false;
            HasItemToTake = true;
        }
    }

    private void CalculateWoodConsumption()
    {
        if (!IsProcessing) return;
        _woodBurnTimer++;
        // Example: with 3 wood and a duration of 60, one unit burns every 60 ticks. When the
        // amount reaches 0, OnWoodAmountChanged stops processing.
        if (_woodBurnTimer >= woodBurnDuration)
        {
            WoodAmount--;
            _woodBurnTimer = 0;
        }
    }

    /// <summary>
    /// Each CS increments a timer before comparing it, so the next tick completes both the wood
    /// burn and the item.
    /// </summary>
    public void SetTimeDone()
    {
        _woodBurnTimer = woodBurnDuration;
        _itemProcessingTimer = itemProcessingDuration;
    }

    public void Interact()
    {
        // When nothing is ready, the indicator's selected item is placed; otherwise the finished
        // item is taken.
        if (!HasItemToTake)
        {
            if (!InteractableIndicatorFurnace) return;
            Item currentSelectedItem = InteractableIndicatorFurnace.CurrentFurnaceSelectedItem;
            if (!currentSelectedItem) return;
            AddMaterial(currentSelectedItem.ItemID);
        }
        else
        {
            TakeMaterial();
        }
    }

    public PlayerRef? CurrentInteractingPlayerConnectionID
    {
        get => null;
        set { }
    }

    private void AddMaterial(int itemId)
    {
        if (!CanAddMaterial) return;
        // CanAddMaterial only becomes true again in RPC_ConsumeMaterial for this player, so a lost
        // reply leaves it false.
        CanAddMaterial = false;
        RPC_AddMaterial(Runner.LocalPlayer, itemId);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AddMaterial(PlayerRef playerRef, int itemId)
    {
        bool pass = false;
        // A value of 0 means an empty plate; only the first request to reach the authority fills
        // it, and later ones get pass false.
        if (ItemOnPlate == 0)
        {
            pass = true;
            ItemOnPlate = itemId;
        }

        // The reply goes to every peer, but only the requesting player acts on it.
        RPC_ConsumeMaterial(playerRef, itemId, pass);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RPC_ConsumeMaterial(PlayerRef playerRef, int itemId, bool pass)
    {
        if (playerRef == Runner.LocalPlayer)
        {
            if (pass)
            {
                RM.code.PlayOneShot(Global.code.Player.sndAddFood, UnityEngine.Random.Range(0.9f, 1.1f));
                // The item leaves the inventory only after the authority has accepted it.
                Global.code.Player.ConsumeItem(itemId, 1);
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

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_TakeItem(PlayerRef playerRef)
    {
        bool pass = false;
        int curItemID = 0;
        // Both conditions must hold; a second take request after the first cleared them gets pass
        // false with item ID 0.
        if (HasItemToTake && ItemOnPlate > 0)
        {
            curItemID = ItemOnPlate;
            pass = true;
            HasItemToTake = false;
            // Clearing the plate triggers OnItemOnPlateChanged, which hides the item models.
            ItemOnPlate = 0;
        }

        RPC_ConfirmTakeItem(playerRef, pass, curItemID);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConfirmTakeItem(PlayerRef playerRef, bool pass, int itemId)
    {
        if (pass)
        {
            if (playerRef == Runner.LocalPlayer)
            {
                if (RM.code.ItemDictionary.TryGetValue(itemId, out var item))
                {
                    Item curItem = Utility.Instantiate(item);
                    if (Global.code.Player.playerStorage.AddItem(curItem))
                    {
                        Global.code.uiInventory.Refresh();
                    }

                    RM.code.PlayOneShot(RM.code.sndLootCorpse, UnityEngine.Random.Range(0.9f, 1.1f));
                    // Random.Range with ints excludes its upper bound, hence the +1 below.
                    // Example: a range of 0 to 3 gives 0, 1, 2 or 3 coal.
                    if (MinCoalCount == 0 && MaxCoalCount == 0) return;
                    Item itemCoal = Utility.Instantiate(RM.code.Coal);
                    itemCoal.Amount = UnityEngine.Random.Range(MinCoalCount, MaxCoalCount + 1);
                    if (Global.code.Player.playerStorage.AddItem(itemCoal))
                    {
                        Global.code.uiInventory.Refresh();
                    }
                }
                else
                {
                    this.LogError($"Furnace ItemID{itemId} 不存在");
                }
                
            }
        }
    }

    private static void OnHasItemToTakeChanged(Changed<Furnace> changed)
    {
        changed.Behaviour.interaction.RefreshDisplay();
    }

    private static void OnItemOnPlateChanged(Changed<Furnace> changed)
    {
        changed.Behaviour.ChangeModel(changed.Behaviour.ItemOnPlate);
        // On the authority, placing ore while wood is present starts processing. Without wood, the
        // ore waits until OnWoodAmountChanged starts it.
        if (changed.Behaviour.Object.HasStateAuthority && changed.Behaviour.WoodAmount > 0)
        {
            if (changed.Behaviour.ItemOnPlate == changed.Behaviour.pfCopperOre.ItemID ||
                changed.Behaviour.ItemOnPlate == changed.Behaviour.pfIronOre.ItemID)
            {
                changed.Behaviour.IsProcessing = true;
            }
        }

        changed.Behaviour.interaction.RefreshDisplay();
    }

    public void AddWood()
    {
        if (!CanWoodRequest) return;
        // This client-side check avoids a round trip when the player has no planks.
        if (Global.code.Player.GetItemAmountByID(RM.code.WoodPlank.ItemID) <= 0)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() +
                                         RM.code.WoodPlank.DisplayName, Color.red);
            return;
        }

        CanWoodRequest = false;
        RPC_AddWood(Runner.LocalPlayer);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AddWood(PlayerRef playerRef)
    {
        bool pass = false;
        // Example: with capacity 10 and WoodAmount 10, the request is rejected and no plank is
        // consumed.
        if (WoodAmount < woodCapacity)
        {
            WoodAmount++;
            pass = true;
        }
        else
        {
            pass = false;
        }

        RPC_ConsumeWood(pass, playerRef);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RPC_ConsumeWood(bool pass, PlayerRef playerRef)
    {
        if (playerRef == Runner.LocalPlayer)
        {
            if (pass)
            {
                PlayAudioAtPos.PlayClipAt(
                    Global.code.Player.sndAddFireWood[
                        UnityEngine.Random.Range(0, Global.code.Player.sndAddFireWood.Length)], transform.position,
                    1f, 1f, 5f, 15f, 2f);
                Global.code.Player.ConsumeItem(RM.code.WoodPlank.ItemID, 1);
            }

            // The guard reopens whether or not the wood was accepted.
            CanWoodRequest = true;
        }
    }

    private static void OnWoodAmountChanged(Changed<Furnace> changed)
    {
        if (changed.Behaviour.InteractableIndicatorFurnace)
        {
            changed.Behaviour.InteractableIndicatorFurnace.RefreshFurnaceWoodAmount();
        }

        changed.Behaviour.ChangeWoodModelsCount();
        // Other peers only update visuals; clamping and processing control happen on the
        // authority.
        if (!changed.Behaviour.Object.HasStateAuthority) return;
        if (changed.Behaviour.WoodAmount <= 0)
        {
            // This clamps any negative count and stops burning.
            changed.Behaviour.WoodAmount = 0;
            changed.Behaviour.IsProcessing = false;
        }
        else if (changed.Behaviour.ItemOnPlate == changed.Behaviour.pfCopperOre.ItemID ||
                 changed.Behaviour.ItemOnPlate == changed.Behaviour.pfIronOre.ItemID)
        {
            changed.Behaviour.IsProcessing = true;
        }
    }

    private void ChangeWoodModelsCount()
    {
        for (int i = 0; i < _addWoodModels.Count; i++)
        {
            // Example: with WoodAmount 3, the first three children are shown; amounts above the
            // child count show them all.
            _addWoodModels[i].SetActive(WoodAmount > i);
        }
    }

    private void ChangeModel(int itemId)
    {
        for (int i = 0; i < Models.Count; i++)
        {
            // Only models whose ItemID matches are shown, so an empty plate (0) hides every model
            // whose ID is not 0.
            Models[i].gameObject.SetActive(Models[i].ItemID == itemId);
        }
    }

    public void SelectPrevItem()
    {
        if (!InteractableIndicatorFurnace) return;
        InteractableIndicatorFurnace.FurnaceSelectedItemIndex--;
    }

    public void SelectNextItem()
    {
        if (!InteractableIndicatorFurnace) return;
        InteractableIndicatorFurnace.FurnaceSelectedItemIndex++;
    }
}

/// <summary>
/// Holds a plain copy of a furnace's networked state keyed by building ID; it does not include the
/// timers.
/// </summary>
public class FurnaceData
{
    public int BuildingID;
    public int WoodAmount;
    public int ItemOnPlate;
    public bool IsProcessing;
    public bool HasItemToTake;

    public void SetFurnaceData(int buildingID, Furnace furnace)
    {
        BuildingID = buildingID;
        WoodAmount = furnace.WoodAmount;
        ItemOnPlate = furnace.ItemOnPlate;
        IsProcessing = furnace.IsProcessing;
        HasItemToTake = furnace.HasItemToTake;
    }
}
