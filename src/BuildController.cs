/*
 * Runs the player's building mode. Start registers this controller on the global player, hands
 * placement and rotation handlers to the player event handler, and subscribes to selection changes
 * so a preview is rebuilt whenever the selected buildable changes. Each frame, Update lets the
 * building helpers snap and manage that preview. Placing a piece either uses up one specific
 * inventory item or consumes the piece's crafting requirements, and it refreshes the requirement
 * counts shown in the combat UI.
 */
using System;
using UltimateSurvival;
using UnityEngine;
using UnityEngine.Diagnostics;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

public sealed class BuildController : MonoBehaviour
{
    /// <summary>
    /// Added to the free rotation offset on each rotate request and multiplied by the sign of the
    /// input, while the snapped rotation moves in fixed steps of 90.
    /// </summary>
    [Tooltip("How fast the player can rotate buildables.")] [SerializeField]
    float m_RotationSpeed = 120;

    /// <summary>
    /// Kept equal to the event handler's selected buildable by SetSelectedPiece. RefreshMaList
    /// reads its requirements, so it must not be null when that runs.
    /// </summary>
    public BuildingPiece    M_SelectedPiece;
    public BuildingHelpers  m_BuildingHelpers;
    [SerializeField] private AudioSource        m_AudioSource;
    private float       m_NextTimeCanPlayAudio;

    public PlayerEventHandler EventHandler;
    public BoatController     BoatController;
    public BuildingHolder     BuildingHolder;
    /// <summary>
    /// Start subscribes OnBuildBuilding, so every invocation is passed on to buildingEventChannel.
    /// </summary>
    public UnityEvent<BuildingPiece> BuiltEvent;
    
    [SerializeField] private BuildingEventChannel buildingEventChannel;

    [Header("Hints")]
    public LocalizedString SomeoneOccupyingHint;
    public LocalizedString DeepWaterHint;
    public LocalizedString UnderAttackHint;
    public LocalizedString DoorNotReadyHint;
    public LocalizedString NoDynamiteHint;
    public LocalizedString NoPowerSourceHint;
    public LocalizedString DontHaveHint;
    public LocalizedString OutOfPowerHint;
    public LocalizedString OutOfFuelHint;
    public LocalizedString MaxConnectPointHint;
    public LocalizedString EnemyNearBy;
    public LocalizedString TurnOff;
    public LocalizedString TurnOn;
    public LocalizedString InteractionProgress;
    public LocalizedString SmallForce;
    public LocalizedString LargeForce;
    public LocalizedString OpenDoor;
    public LocalizedString CloseDoor;
    public LocalizedString OpenWindow;
    public LocalizedString CloseWindow;
    public LocalizedString Repair;
    public LocalizedString FillSeaWater;
    public LocalizedString AddToWishList;

    public LocalizedString DecomposeItem;
    public LocalizedString CannotUseUnderwater;
    public LocalizedString DiscoveredNewLocation;
    public LocalizedString UseToolsToCollect;
    
    public LocalizedString Collect;
    public LocalizedString CraftFailed;
    public LocalizedString FarFromTheWorkstation;
    public LocalizedString WrongTool;
    public LocalizedString SureDemolish;
    public LocalizedString Demolish;
    public LocalizedString TakeDecomposeItem;
    public LocalizedString LeaveVehicleFirst;
    public LocalizedString CantUseBandage;
    public LocalizedString Neutral;
    public LocalizedString Recycle;
    public LocalizedString ShowUICombat;
    public LocalizedString HdieUICombat;
    public LocalizedString DontAllowBuildHere;
    public LocalizedString OccupyLocationFirst;
    public LocalizedString SureToSleep;
    public LocalizedString InventoryIsFull;

    void Start()
    {
        Global.code.Player.MyBuildController = this;
        // EventHandler must be fetched before the helpers are initialized and the handlers are
        // registered, because both of those steps use it.
        EventHandler = GetComponent<PlayerEventHandler>();
        m_BuildingHelpers.Initialize (transform, EventHandler, m_AudioSource);

        // The event handler calls these handlers. The bool they return reports whether the place
        // or rotate action was accepted.
        EventHandler.PlaceObject.SetTryer(Try_Place);
        EventHandler.RotateObject.SetTryer(Try_RotateObject);

        EventHandler.SelectedBuildable.AddChangeListener(OnChanged_SelectedBuildable);
        BuiltEvent.AddListener(OnBuildBuilding);
    }

    public void OnBuildBuilding(BuildingPiece piece)
    {
        buildingEventChannel.Raise(piece);
    }

    /// <summary>
    /// Setting the event value lets the change listener registered in Start rebuild or clear the
    /// preview. The public field is then updated to match.
    /// </summary>
    public void SetSelectedPiece(BuildingPiece _buildingPiece)
    {
        EventHandler.SelectedBuildable.Set (_buildingPiece);
        M_SelectedPiece = _buildingPiece;
        
        // Deselecting hides the requirement list and resets both the decoration id and the current
        // building item, so the next placement starts from a clean state.
        if (_buildingPiece == null)
        {
            Global.code.uiCombat.NeedMaRoot.gameObject.SetActive(false);

            if (Global.code.Player.DecorationPiece != 0)
            {
                Global.code.Player.DecorationPiece = 0;
            }

            if (Global.code.Player.CurBuildingItem)
            {
                Global.code.Player.CurBuildingItem = null;
            }                
        }
    }
    
    void OnChanged_SelectedBuildable()
    {
        // The old preview is cleared first so that only one preview exists at a time.
        if (m_BuildingHelpers.PreviewExists())
            m_BuildingHelpers.ClearPreview();

        BuildingPiece piece = EventHandler.SelectedBuildable.Get();
        if (piece != null)
        {
            m_BuildingHelpers.SpawnPreview (piece.gameObject);
            // The original tint is taken from the first renderer of the new preview, so a piece
            // needs at least one renderer.
            m_BuildingHelpers.PreviewColor = m_BuildingHelpers.CurrentPreviewPiece.Renderers[0].material.color;
        }
    }

    bool Try_RotateObject (float rotationSign)
    {
        // Rotation only happens while the view is unlocked and a preview exists. For sign 1 and
        // speed 120, the free offset grows by 120 and the snap offset by 90. A sign of 0 counts as
        // negative and subtracts 90.
        if (EventHandler.ViewLocked.Is (false) && m_BuildingHelpers.PreviewExists())
        {
            m_BuildingHelpers.RotationOffset += m_RotationSpeed * rotationSign;

            if (rotationSign > 0)
            {
                m_BuildingHelpers.SnapRotationOffset += 90;
            }
            else
            {
                m_BuildingHelpers.SnapRotationOffset -= 90;
            }
            
            return true;
        }
        return false;
    }

    bool Try_Place ()
    {
        if (m_BuildingHelpers.PreviewExists() == false || m_BuildingHelpers.PlacementAllowed == false)
            return false;

        // This path places a single specific inventory item: that exact item is consumed and the
        // selection is cleared, so it can be placed only once.
        if (Global.code.Player.CurBuildingItem)
        {
            m_BuildingHelpers.PlacePiece (false);
            Global.code.Player.ConsumeSpecificItem(Global.code.Player.CurBuildingItem.M_Item);
            SetSelectedPiece(null);
        }
        else
        {
            // This path consumes each crafting requirement by item ID and amount before placing
            // the piece.
            for (int i = 0; i < m_BuildingHelpers.CurrentPreviewPiece.M_Craftable.itemRequirements.Length; i++)
            {
                CraftingItemRequirement itemRequired = m_BuildingHelpers.CurrentPreviewPiece.M_Craftable.itemRequirements[i];
                Global.code.Player.ConsumeItem(itemRequired.item.GetComponent<Item>().ItemID, itemRequired.amount);
            }
            
            m_BuildingHelpers.PlacePiece(true);

            // A decoration id of 0 means a normal piece, so only the requirement counts are
            // refreshed. A nonzero id is an item ID: once the player owns none of that item, it is
            // reset and the piece is deselected.
            if (Global.code.Player.DecorationPiece == 0)
            {
                RefreshMaList();
            }

            if (Global.code.Player.DecorationPiece != 0)
            {
                var index = Global.code.Player.DecorationPiece;
                if (Global.code.Player.GetItemAmountByID(index) <= 0)
                {
                    Global.code.Player.DecorationPiece = 0;
                    SetSelectedPiece(null);
                }
            }
        }



        return true;
    }

    /// <summary>
    /// For each requirement, finds the UI child named after the item and then its "Count" child.
    /// For example, owning 3 of 5 shows "3/5" in red, and owning 5 or more shows green.
    /// Requirements with no item are skipped.
    /// </summary>
    public void RefreshMaList()
    {
        foreach (var Requirement in M_SelectedPiece.M_Craftable.itemRequirements)
        {
            if (Requirement.item)
            {
                Text       text              = Global.code.uiCombat.NeedMaRoot.Find(Requirement.item.name).Find("Count").GetComponent<Text>();
                int        OwnedAmount       =  Global.code.Player.GetItemAmountByID(Requirement.item.GetComponent<Item>().ItemID);
                
                text.text = OwnedAmount.ToString() + "/" + Requirement.amount;
                text.color = OwnedAmount >= Requirement.amount ? Color.green : Color.red;
            }
        }
    }

    /// <summary>
    /// Free build always passes, and so does the single-item path. Otherwise the method returns
    /// false at the first requirement the player owns too little of.
    /// </summary>
    public bool HasRequiredItems()
    {
        if (Global.code.FreeBuild)
        {
            return true;
        }

        if (!Global.code.Player.CurBuildingItem)
        {
            for (int i = 0; i < m_BuildingHelpers.CurrentPreviewPiece.M_Craftable.itemRequirements.Length; i++)
            {
                CraftingItemRequirement itemRequired = m_BuildingHelpers.CurrentPreviewPiece.M_Craftable.itemRequirements[i];
                if (Global.code.Player.GetItemAmountByID(itemRequired.item.GetComponent<Item>().ItemID) < itemRequired.amount) return false;
            }
        }

        return true;
    }

    void Update()
    {
        // Nothing runs until the global instance and the global data are both available.
        if (!Global.code) return;
        if (!GlobalDataHelper.IsGlobalDataValid())
        {
            return;
        }
        
        // HasSocket is reset every frame so that a socket found earlier doesn't carry over.
        // LookForSnaps runs before ManagePreview, and each call checks for a preview on its own.
        m_BuildingHelpers.HasSocket = false;

        if (m_BuildingHelpers.PreviewExists()) m_BuildingHelpers.LookForSnaps();
        if (m_BuildingHelpers.PreviewExists()) m_BuildingHelpers.ManagePreview();
    }
}
