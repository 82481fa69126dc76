/*
 * Runs the in-game HUD. Each frame, Update reads the player's stats, vehicle, fishing and voice
 * state and writes them into bars, texts and panel visibility. Gameplay code calls the public
 * Show, Hide and Add methods to open short-lived hints, tooltips, control tips and dialogs. While
 * the player holds the storage tool or the repair hammer, a matching flow raycasts from the screen
 * centre each frame, outlines a building piece within 4 units and acts on right mouse. The
 * confirmation, drifting-bottle and rename dialogs freeze walking and mouse look and set
 * IsFocusedInteraction, and their close methods undo this. Wishlist, squad, quick-slot and voice
 * indicators are rebuilt or toggled from lists and dictionaries kept here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Voice.Unity;
using QuestSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Single HUD component whose serialized references are wired in the scene. Other code reaches it
/// through Global.code.uiCombat, and some methods here call back through that same path rather than
/// through this. Most Show/Hide pairs check activeSelf before calling SetActive, so calling them
/// repeatedly is cheap.
/// </summary>
public sealed class UICombat : MonoBehaviour
{
    public GameObject CombatRoot;
    /// <summary>
    /// Parent of world-object indicators. Update hides it while Global.code.OnGUI is true and shows
    /// it otherwise.
    /// </summary>
    public Transform objectIndicatorHolder;

    /// <summary>
    /// Hidden while a confirmation, drifting-bottle or rename dialog is open and shown again when
    /// that dialog closes.
    /// </summary>
    public Transform interactionIndicatorRoot;

    public GameObject locationPanel;

    public Image iconLocationFaction;

    public Text txtLocationName;

    public Text txtLocationFaction;

    public GameObject hintPanel;

    public Transform hintBG;

    public Text hint;

    public GameObject blueprintHintPanel;

    public Text txtBlueprintHint;

    public RawImage imgBlueprintHint;

    public GameObject NewBlueprintPanel;

    public Text txtNewBlueprintHint;

    public Text txtNewBlueprintDesHint;

    public RawImage imgNewBlueprintHint;

    public ShowBtn UnlockItemPre;

    public Transform UnlockItemRoot;

    public Text titleName;

    public Text titleDescription;

    public Image titleIcon;

    public Animation titlePanelAnim;

    public GameObject rollHintPanel;

    public Transform rollHintTextPrefab;

    public GameObject tooltipPanel;

    public Transform tooltipBG;

    public Text tooltip;

    /// <summary>
    /// Text waiting to be shown by a delayed ShowTooltip call. HideTooltip sets it to empty, so a
    /// tooltip hidden before its delay ends never appears.
    /// </summary>
    private string toolTipText;

    public GameObject crosshairGroup;

    /// <summary>
    /// Its GameObject is kept active only while the aim is shown; ShowHitEnemyInfo starts its
    /// effect.
    /// </summary>
    public ShootEnemyAimEffect HitEnemySymbol;

    /// <summary>
    /// Width is rewritten each frame to MaxHealth * 2, so a larger maximum health draws a longer
    /// bar.
    /// </summary>
    public RectTransform healthBarBG;

    public Image healthBar;

    public Image targetHealthBar;

    public Text txtDebug;

    public Image hungerBar;

    public Image thirstBar;

    public Image staminaBar;

    public Image energyBar;

    public GameObject DefenceBodyGroup;

    public Image DefenceBodyIcon;

    public GameObject DefenceHeadGroup;

    public Image DefenceHeadIcon;

    /// <summary>
    /// Lung-air bar. It is shown only when no rebreather with remaining condition is worn;
    /// otherwise the tank bar replaces it.
    /// </summary>
    [Header("air")]
    public Image airBar;

    /// <summary>
    /// Fill is the rebreather's Condition / MaxCondition, and 0 whenever the lung-air bar is in
    /// use.
    /// </summary>
    public Image AirTankBar;

    /// <summary>
    /// airPart and airTankPart are swapped by Update so that exactly one of them is active at a
    /// time.
    /// </summary>
    [SerializeField]
    private GameObject airPart;

    [SerializeField]
    private GameObject airTankPart;

    /// <summary>
    /// Container for both air bars. It is forced on underwater and otherwise shown only while Air
    /// is below MaxAir.
    /// </summary>
    [SerializeField]
    private GameObject airGroup;

    public GameObject staminaPanel;

    [Header("Time")]
    public Text txtDays;

    public Text txtTimer;

    public Text txtHour;

    public GameObject noStaminaWarning;

    public GameObject lowThirstWarning;

    public GameObject lowHungerWarning;

    [Header("ammoPanel")]
    public GameObject ammoPanel;

    public GameObject batteryPanel;

    public Text ammoText;

    public RawImage fireMode;

    public Text txtBattery;

    /// <summary>
    /// Entries rendered as icons under wishlistGroup. AddWishlist caps the list at 10 entries, and
    /// RefreshWishlist rebuilds the icons from it.
    /// </summary>
    [Header("Wishlist")]
    public List<WishlistItem> wishlist = new List<WishlistItem>();

    public Transform wishlistGroup;

    public Transform wishlistIcon;

    public Transform objectivePrefab;

    public Transform objectiveGroup;


    public Transform buffHintGroup;

    public Transform buffHint;

    public GameObject buffHintHungry;

    public GameObject buffHintThirsty;

    public GameObject buffHintTired;

    public GameObject buffHintFreezing;

    public GameObject buffHintBleeding;

    public GameObject buffHintStaminaRecovery;

    public GameObject buffHintMaxAirBonus;

    public Transform hitDirectionPanel;

    public Transform hitDirectionPrefab;

    [Header("Building Material")]
    public GameObject BuildingInfo;

    public Transform NeedMaRoot;

    public Transform MaPrefab;

    [Header("InteractBar")]
    public GameObject InteractBarRoot;

    public Image InteractBar;

    [SerializeField]
    private Text textInteract;

    [Header("HWControllingTips")]
    public GameObject HWControllingTips;

    public GameObject LightTips;

    public GameObject WeaponTips;

    public Image HeatIndicator;

    /// <summary>
    /// Set by ShowHWTips for the gun and mortar types; Update reads its Heat / MaxHeat while the
    /// weapon tips are showing.
    /// </summary>
    public HeavyWeaponController CurHMG;

    [SerializeField]
    public Image SearchLightExitTxt;

    [SerializeField]
    public Image HMGExitTxt;

    [Header("VehicleTips")]
    public GameObject VehicleGroup;

    public GameObject TwoGroup;

    public GameObject FourGroup;

    public GameObject NomalBoatGroup;

    public GameObject SailBoatGroup;

    public GameObject SailControllerGroup;

    public GameObject HelicopetorGroup;

    public GameObject PassengerGroup;

    public GameObject VehicleFuelBarObj;

    public Image VehicleFuelBar;

    public GameObject VehicleHealBarObj;

    public Image VehicleHealBar;

    public Text VehicleSpeedTxt;

    public Text VehicleFueTxt;

    [SerializeField]
    public Image SailControlTxt;

    [SerializeField]
    public Image SailLeftTxt;

    [SerializeField]
    public Image SailRightTxt;

    [SerializeField]
    public Image SailBoatLeftTxt;

    [SerializeField]
    public Image SailBoatRightTxt;

    [SerializeField]
    public Image SailBoatExitTxt;

    [SerializeField]
    public Image BoatForwardTxt;

    [SerializeField]
    public Image BoatBackwardTxt;

    [SerializeField]
    public Image BoatLeftTxt;

    [SerializeField]
    public Image BoatRightTxt;

    [SerializeField]
    public Image BoatBoostTxt;

    [SerializeField]
    public Image BoatExitTxt;

    [SerializeField]
    public Image HelicoperForwardTxt;

    [SerializeField]
    public Image HelicoperBackwardTxt;

    [SerializeField]
    public Image HelicoperLeftTxt;

    [SerializeField]
    public Image HelicoperRightTxt;

    [SerializeField]
    public Image HelicoperExitTxt;

    [Header("ItemTips")]
    public Transform infoPanel;

    public Text txtItemName;

    public Text txtItemDescription;

    public Text txtItemValue;

    public GameObject BtnGroup;

    [Header("FishPenal")]
    public GameObject FishPenal;

    public Transform FishTarget;

    public Transform FishIndicator;

    /// <summary>
    /// Current vertical position of the fishing indicator, moved each frame between -119 and 87.
    /// </summary>
    private float tempYPos;

    /// <summary>
    /// Direction of the fishing indicator's sweep: true moves it up, false moves it down.
    /// </summary>
    private bool isRise;

    [Header("ShowBuoy")]
    public Transform BuoyRoot;

    public Transform BuoySeed;

    public Transform RaftFlagSeed;

    public Transform FishnetSeed;

    public Transform DeathBoxSeed;

    public Transform StoragehBoxSeed;

    /// <summary>
    /// Marker transforms created by AddMarker. RemoveBuoy takes an entry out and destroys its
    /// object.
    /// </summary>
    private List<Transform> Buoys = new List<Transform>();

    [Header("ShowPlayName")]
    public Transform DummyNameRoot;

    public Transform DummyNameSeed;

    /// <summary>
    /// Name labels created by AddDummyNameHint and destroyed by RemoveDummyName.
    /// </summary>
    private List<Transform> DummyNames = new List<Transform>();

    [Header("SquadPenal")]
    public GameObject SquadPenal;

    public Text SquadName;

    public Transform MemberRoot;

    public Transform MemberSeed;

    public Button SquadFuctionBtn;

    public Text SquadFuctionBtnTxt;

    public GameObject QuadQuestionPenal;

    public Text QuestionTxt;

    public Button AcceptBtn;

    public Button RefuseBtn;

    [Header("WirePenal")]
    public GameObject WirePenal;

    [Header("ElectricObjPenal")]
    public GameObject ElectricObjPenal;

    public GameObject ToggleGroup;

    public GameObject InstallBattery;

    public GameObject ReamoveBattery;

    [Header("MetalDetector")]
    public GameObject MetalDetectorPenal;

    [Header("SleepGroup")]
    public GameObject SleepPenal;

    [SerializeField]
    private Text SleepPeopleCountTxt;

    [Header("Welding")]
    public GameObject WeldingPenal;

    [SerializeField]
    private Text WeldingBuildingDurabilityTxt;

    [Header("HeadLight")]
    public GameObject HeadLightPenal;

    [Header("UI InGameTextChat")]
    [SerializeField]
    private UIInGameTextChat uiInGameTextChat;

    [Space(25f)]
    public GameObject AimObj;

    /// <summary>
    /// Filled lazily by FindMainCameraIfNotSet from Camera.main.
    /// </summary>
    private Camera _mainCamera;

    /// <summary>
    /// True only when no GUI, game menu, settings or invite window is open; it drives the aim and
    /// hit-marker visibility.
    /// </summary>
    private bool showAim;

    /// <summary>
    /// Faction of the last location passed to ShowLocationPenal. It picks the icon, the label and
    /// the label colour.
    /// </summary>
    private Faction tempFaction;

    /// <summary>
    /// Recomputed each frame and applied to the background, health bar and target health bar, so
    /// all three share one size.
    /// </summary>
    private Vector2 healthBarSize;

    private RectTransform healthBarRect;

    private RectTransform targetHealthBarRect;

    /// <summary>
    /// Set when OpenBlueprintPenal closed the inventory, so HideNewBlueprintHint knows to reopen it
    /// and then clear the flag.
    /// </summary>
    private bool reStartInventory;

    [Header("ShowHintWithKeycode")]
    [SerializeField]
    private GameObject HintWithKeycodePenal;

    [SerializeField]
    private Image KeyCodePicture;

    [SerializeField]
    private Text KeyCodePictureTxt;

    [Header(" BuildingStorage")]
    [SerializeField]
    private GameObject BuildingStorageGroup;

    /// <summary>
    /// Piece targeted by the storage tool flow. Its Outline component is added when the piece is
    /// close and removed when the target changes or the UI hides.
    /// </summary>
    public BuildingPiece S_CurrentLookingAtBuildingPiece;

    [SerializeField]
    [Header("建筑物修理")]
    private GameObject repairBuildingGroup;

    [SerializeField]
    private GameObject repairGroup;

    [SerializeField]
    private Text tmpRepairBuilding;

    /// <summary>
    /// Piece targeted by the repair-hammer flow, with the same outline rules as the storage target.
    /// </summary>
    public BuildingPiece currentLookingAtBuildingPiece;

    /// <summary>
    /// Set once a confirmed demolish has been applied. While it is non-null, RefreshRepairUI skips
    /// the hold-to-demolish progress.
    /// </summary>
    private GameObject DemolishObj;

    /// <summary>
    /// Seconds the right mouse button has been held on a repair target. It resets to 0 on release
    /// or when the demolish fires.
    /// </summary>
    private float timer;

    /// <summary>
    /// True while a focused dialog is open. The storage and repair flows keep running during GUI
    /// mode only while this is set.
    /// </summary>
    public bool IsFocusedInteraction;

    /// <summary>
    /// Last confirmation dialog created. While this reference still tests true, right mouse does
    /// not open another dialog.
    /// </summary>
    public UIConfirmation uiConfirmation;

    public GameObject DriftingBottlePenal;

    public Button CloseDriftingBottlePenalBtn;

    public TextMeshProUGUI DriftingBottleContent;

    [SerializeField]
    private GameObject renamePenal;

    [SerializeField]
    private TMP_InputField inputField;

    [SerializeField]
    private Button renameConfirmBtn;

    [SerializeField]
    private Button renameCancelBtn;

    /// <summary>
    /// Chest being renamed. It is cleared by CloseRenamePenal, so RenameChestStorage does nothing
    /// once the panel has closed.
    /// </summary>
    private ChestStorage curChestStorage;

    [Header("QuickSlot")]
    public Transform quickSlotIconGroup;

    /// <summary>
    /// Selected quick-slot index, or null for no selection. Assign through QuickSlotIndex so the
    /// slot visuals refresh.
    /// </summary>
    private int? _quickSlotSelectedIndex;

    [SerializeField]
    [Header("Right Side Vertical Group")]
    private VerticalLayoutGroup rightSideVerticalGroup;

    [SerializeField]
    private CurrentTrackingQuestLabel currentTrackingQuestLabel;

    [Header("Voice Chat")]
    [SerializeField]
    private Transform voiceChatPlayerSpeakingIndicatorsRoot;

    [SerializeField]
    private VoiceChatIndicator pfVoiceChatIndicator;

    /// <summary>
    /// Indicator for the local player. It is shown while the primary recorder is transmitting.
    /// </summary>
    private VoiceChatIndicator _selfVoiceChatIndicator;

    /// <summary>
    /// One indicator per remote speaker, added in OnSpeakerCreated and removed with its GameObject
    /// in OnRemoteVoiceRemove.
    /// </summary>
    private readonly Dictionary<Speaker, VoiceChatIndicator> _speakerVoiceChatIndicatorDict = new Dictionary<Speaker, VoiceChatIndicator>();

    [SerializeField]
    private Image imgMicrophoneStatus;

    [SerializeField]
    private GameObject voiceMicrophoneIndicatorRoot;

    /// <summary>
    /// playerRttUpdateInterval is the repeat rate in seconds for UpdateRTT while the ping readout
    /// is on.
    /// </summary>
    [Header("Player RTT")]
    [SerializeField]
    private float playerRttUpdateInterval = 0.5f;

    /// <summary>
    /// Ping above this many milliseconds colours the readout playerRttColorBad; a ping equal to the
    /// threshold still uses the normal colour.
    /// </summary>
    [SerializeField]
    private int playerRttColorBadThreshold = 500;

    [SerializeField]
    private Color playerRttColorNormal = Color.white;

    [SerializeField]
    private Color playerRttColorBad = Color.red;

    [SerializeField]
    private TextMeshProUGUI tmpRTT;

    /// <summary>
    /// Connects to the voice client when one exists. Without a client it returns before
    /// subscribing, and before the network status refresh.
    /// </summary>
    private void OnEnable()
    {
        var fusionVoiceClient = Global.code.VoiceChatManager.FusionVoiceClient;
        if (fusionVoiceClient == null)
        {
            return;
        }

        // Each speaker linked after this point gets its own indicator through OnSpeakerCreated.
        fusionVoiceClient.SpeakerLinked += OnSpeakerCreated;
        fusionVoiceClient.Client.AddCallbackTarget(this);

        // Enabling the HUD again re-evaluates whether the ping readout should be shown.
        UpdateNetworkStatusDisplay();
    }

    /// <summary>
    /// Mirrors OnEnable, so a disabled HUD receives no speaker-linked events or client callbacks.
    /// </summary>
    private void OnDisable()
    {
        var fusionVoiceClient = Global.code.VoiceChatManager.FusionVoiceClient;
        if (fusionVoiceClient)
        {
            fusionVoiceClient.SpeakerLinked -= OnSpeakerCreated;
            fusionVoiceClient.Client.RemoveCallbackTarget(this);
        }
    }

    /// <summary>
    /// One-time setup. The quick-slot icons and the voice indicators are built before the panels
    /// are hidden and before the health-bar rects are cached for Update.
    /// </summary>
    private void Start()
    {
        RefreshQuickSlot();
        InitVoiceChat();
        // Every transient panel starts hidden, whatever state the scene saved.
        HidePanels();
        healthBarRect = healthBar.GetComponent<RectTransform>();
        targetHealthBarRect = targetHealthBar.GetComponent<RectTransform>();
        // Initial ammo text until other code writes a value.
        Global.code.uiCombat.ammoText.text = "∞";

        renameConfirmBtn.onClick.AddListener(RenameChestStorage);
        renameCancelBtn.onClick.AddListener(CloseRenamePenal);
        UpdateNetworkStatusDisplay();
    }

    /// <summary>
    /// Deactivates every pop-up, tip and dialog panel. The tooltip and hint helpers also cancel
    /// pending invokes and clear the tooltip text.
    /// </summary>
    public void HidePanels()
    {
        HideHint();
        HideBlueprintHint();
        HideNewBlueprintHint();
        HideTooltip();
        tooltipPanel.SetActive(false);
        BuildingInfo.SetActive(false);
        infoPanel.gameObject.SetActive(false);
        HWControllingTips.SetActive(false);
        VehicleGroup.SetActive(false);
        FishPenal.SetActive(false);
        SquadPenal.SetActive(false);
        QuadQuestionPenal.SetActive(false);
        titlePanelAnim.gameObject.SetActive(false);
        WirePenal.SetActive(false);
        ElectricObjPenal.SetActive(false);
        repairBuildingGroup.SetActive(false);
        locationPanel.SetActive(false);
        MetalDetectorPenal.SetActive(false);
        SleepPenal.SetActive(false);
        HintWithKeycodePenal.SetActive(false);
        renamePenal.SetActive(false);
        WeldingPenal.SetActive(false);
        HeadLightPenal.SetActive(false);
        DriftingBottlePenal.SetActive(false);
    }

    /// <summary>
    /// Spawns one pickup line showing "+count", the item's icon and its display name, then starts
    /// the RollHintEffect on it.
    /// </summary>
    public void AddRollHint(int count, Item item)
    {
        var tempRollHint = Instantiate(
            rollHintTextPrefab,
            transform.position,
            Quaternion.identity);
        // The prefab must contain children named Count, Icon and Name; Find returns null otherwise
        // and the component lookup fails.
        tempRollHint.Find("Count").GetComponent<Text>().text = "+" + count;
        tempRollHint.Find("Icon").GetComponent<RawImage>().texture = item.icon;
        tempRollHint.Find("Name").GetComponent<Text>().text = item.GetDisplayName();

        // The prefab is instantiated at the HUD position before being parented, and localScale is
        // reset afterwards so the parent's scale does not shrink or stretch it.
        tempRollHint.SetParent(rollHintPanel.transform);
        tempRollHint.localScale = Vector3.one;

        tempRollHint.GetComponent<RollHintEffect>().StartEffect();
    }

    /// <summary>
    /// Delays the tooltip by duration seconds. A second call before the first fires replaces the
    /// text, and both invokes then show that newest text.
    /// </summary>
    public void AddTooltip(string txt, float duration = 0.5f)
    {
        toolTipText = txt;
        // The string name must match ShowTooltip exactly, because Invoke and CancelInvoke find the
        // method by name.
        Invoke("ShowTooltip", duration);
    }

    /// <summary>
    /// Invoked after the AddTooltip delay. Update keeps moving the panel to the mouse position
    /// while it is shown.
    /// </summary>
    public void ShowTooltip()
    {
        // An empty text means HideTooltip ran in between, so the panel stays hidden.
        if (toolTipText != "")
        {
            tooltipPanel.SetActive(true);
            tooltip.text = toolTipText;
        }
    }

    /// <summary>
    /// Cancels any pending ShowTooltip and clears the text, so a delayed show cannot reopen the
    /// panel.
    /// </summary>
    public void HideTooltip()
    {
        CancelInvoke("ShowTooltip");
        toolTipText = "";
        tooltipPanel.SetActive(false);
    }

    /// <summary>
    /// Shows a coloured one-line hint and optionally plays a sound. With the default hideTime of
    /// -99 the hint hides itself after 2.5 seconds; any other value leaves it up until HideHint is
    /// called.
    /// </summary>
    public void AddHint(string txt, Color color, float hideTime = -99, AudioClip snd = null)
    {
        if (hintPanel)
        {
            hintPanel.SetActive(true);
            hint.text = txt;
            hint.color = color;
            // Resets the background's vertical scale to 1, which the hint's own effects may have
            // changed.
            var temp = hintBG.localScale;
            temp.y = 1;
            hintBG.localScale = temp;

            if (snd)
            {
                RM.code.PlayOneShot(snd);
            }

            // Cancelling first restarts the 2.5-second countdown, so back-to-back hints each stay
            // up for the full time.
            if (hideTime == -99)
            {
                CancelInvoke("HideHint");
                Invoke("HideHint", 2.5f);
            }
        }
    }

    public void HideHint()
    {
        if (hintPanel)
        {
            hintPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the found-blueprint banner for 5 seconds. An item blueprint takes priority; the
    /// building piece is used only when blueprint is null. With both null, the previous name and
    /// texture stay.
    /// </summary>
    public void AddBlueprintHint(Item blueprint, BuildingPiece buildingPiece = null)
    {
        blueprintHintPanel.SetActive(true);
        if (blueprint)
        {
            txtBlueprintHint.text = blueprint.GetDisplayName();
            imgBlueprintHint.texture = blueprint.icon;
        }
        else if (buildingPiece)
        {
            txtBlueprintHint.text = buildingPiece.DisplayName;
            imgBlueprintHint.texture = buildingPiece.icon;
        }

        // This resets hintBG, the regular hint's background, not a separate blueprint background.
        var temp = hintBG.localScale;
        temp.y = 1;
        hintBG.localScale = temp;
        RM.code.PlayOneShot(RM.code.sndTreasureFound);

        // Restarting the invoke means the most recent call decides when the banner hides.
        CancelInvoke("HideBlueprintHint");
        Invoke("HideBlueprintHint", 5f);
    }

    public void HideBlueprintHint()
    {
        blueprintHintPanel.SetActive(false);
    }

    /// <summary>
    /// Opens the new-blueprint panel with the item's name and icon. When hideInventory is true it
    /// closes the inventory first and records that it should reopen when the panel is dismissed.
    /// </summary>
    public void OpenBlueprintPenal(Blueprint blueprint, bool hideInventory)
    {
        NewBlueprintPanel.SetActive(true);
        txtNewBlueprintHint.text = blueprint.GetComponent<Item>().DisplayName;
        imgNewBlueprintHint.texture = blueprint.GetComponent<Item>().icon;
        // Description comes from the first unlocked item when it exists, otherwise from the first
        // unlocked building. With neither, the previous description stays.
        if (blueprint.UnlockItems.Length > 0 && blueprint.UnlockItems[0] != null)
        {
            txtNewBlueprintDesHint.text = blueprint.UnlockItems[0].DisplayDescription;
        }
        else if (blueprint.UnlockBuildings.Length > 0)
        {
            txtNewBlueprintDesHint.text = blueprint.UnlockBuildings[0].DisplayDescription;
        }

        RM.code.PlayOneShot(RM.code.sndTreasureFound);

        if (hideInventory)
        {
            Global.code.uiInventory.Close(true, false);
        }

        // Always overwritten, so a later call without hideInventory cancels a pending inventory
        // reopen.
        reStartInventory = hideInventory;
    }
    /// <summary>
    /// Closes the new-blueprint panel and reopens the inventory only if OpenBlueprintPenal closed
    /// it.
    /// </summary>
    public void HideNewBlueprintHint()
    {
        NewBlueprintPanel.SetActive(false);
        if (reStartInventory)
        {
            Global.code.uiInventory.Open();
            reStartInventory = false;
        }
    }

    /// <summary>
    /// Fills the title panel and replays its animation from the start, so a new title interrupts
    /// one that is still animating.
    /// </summary>
    public void AddTitle(string title, string description, Sprite icon, AudioClip audioClip = null)
    {
        titlePanelAnim.gameObject.SetActive(true);
        titleName.text = title;
        titleDescription.text = description;

        if (icon)
        {
            titleIcon.sprite = icon;
            titleIcon.gameObject.SetActive(true);
        }
        else
        {
            titleIcon.gameObject.SetActive(false);
        }

        // Rewind before Play restarts the clip even while it is already playing.
        titlePanelAnim.Rewind();
        titlePanelAnim.Play();

        if (audioClip)
        {
            RM.code.PlayOneShot(audioClip);
        }
    }

    /// <summary>
    /// Per-frame HUD refresh. Player-dependent parts run only when both the world scene and the
    /// player exist; the tooltip, info panel, voice indicators and chat key run every frame
    /// regardless.
    /// </summary>
    private void Update()
    {
        // Guard for frames before the world or the player exists, such as during loading.
        if (WorldScene.code && Global.code.Player)
        {
            if (Global.code.OnGUI)
            {
                objectIndicatorHolder.gameObject.SetActive(false);
            }
            else
            {
                objectIndicatorHolder.gameObject.SetActive(true);
            }

            // The aim shows only when none of the listed windows is active. For example, opening
            // the settings menu hides both the aim and the hit marker.
            showAim = !Global.code.OnGUI && !Global.code.uiGameMenu.gameObject.activeSelf &&
                      !Mainframe.code.uiSettings.gameObject.activeSelf &&
                      !Global.code.UIInviteSteamFriend.gameObject.activeSelf;
            AimObj.SetActive(showAim);
            HitEnemySymbol.gameObject.SetActive(showAim);

            // Width is twice MaxHealth. For example, MaxHealth 100 gives a 200-unit bar, while the
            // height keeps the background's current value.
            healthBarSize = new Vector2(Global.code.Player.MaxHealth * 2f, healthBarBG.sizeDelta.y);
            healthBarBG.sizeDelta = healthBarSize;
            healthBarRect.sizeDelta = healthBarSize;
            targetHealthBarRect.sizeDelta = healthBarSize;

            // Fill amounts are ratios. For example, Health 30 with MaxHealth 120 fills 0.25, and
            // TargetHealth draws a second bar behind it.
            healthBar.fillAmount = Global.code.Player.Health / Global.code.Player.MaxHealth;
            targetHealthBar.fillAmount = Global.code.Player.TargetHealth / Global.code.Player.MaxHealth;
            hungerBar.fillAmount = Global.code.Player.Hunger / 100f;
            thirstBar.fillAmount = Global.code.Player.Thirst / 100f;
            // Stamina is divided by MaxEnergy, so both the stamina and energy bars scale against
            // the same maximum.
            staminaBar.fillAmount = Global.code.Player.Stamina / Global.code.Player.MaxEnergy;
            energyBar.fillAmount = Global.code.Player.Energy / Global.code.Player.MaxEnergy;
            // A rebreather with condition above 0 replaces lung air: the tank bar shows Condition
            // / MaxCondition and airPart is hidden. With no rebreather, or an empty one, the lung
            // bar shows Air / MaxAir.
            if (Global.code.Player.rebreather && Global.code.Player.rebreather.Condition > 0.0f)
            {
                AirTankBar.fillAmount = Global.code.Player.rebreather.Condition / Global.code.Player.rebreather.MaxCondition;
                if (airPart.activeSelf)
                {
                    airPart.SetActive(false);
                }

                if (!airTankPart.activeSelf)
                {
                    airTankPart.SetActive(true);
                }
            }
            else
            {
                if (!airPart.activeSelf)
                {
                    airPart.SetActive(true);
                }

                if (airTankPart.activeSelf)
                {
                    airTankPart.SetActive(false);
                }

                airBar.fillAmount = Global.code.Player.Air / Global.code.Player.MaxAir;
                AirTankBar.fillAmount = 0.0f;
            }

            // Each defence icon is shown only when that defence is above 0. Index 1 is passed for
            // the body and 0 for the head.
            DefenceBodyGroup.gameObject.SetActive(Global.code.Player.DefenceBody > 0.0f);
            DefenceHeadGroup.gameObject.SetActive(Global.code.Player.DefenceHead > 0.0f);
            DefenceBodyIcon.fillAmount = Global.code.Player.GetDefencePercentage(1);
            DefenceHeadIcon.fillAmount = Global.code.Player.GetDefencePercentage(0);
            // Underwater the air group is always visible. On land it shows only until air refills,
            // so a full Air equal to MaxAir hides it.
            if (FPSRigidBodyWalker.code.isUnderWater)
            {
                airGroup.SetActive(true);
            }
            else
            {
                airGroup.SetActive(Global.code.Player.Air < Global.code.Player.MaxAir);
            }

            // Warnings switch on below 20; exactly 20 does not trigger them.
            lowHungerWarning.SetActive(Global.code.Player.Hunger < 20.0f);
            lowThirstWarning.SetActive(Global.code.Player.Thirst < 20.0f);

            txtDays.text = EnviroSkyMgr.instance.GetCurrentDay().ToString();
            txtTimer.text = WorldScene.code.Minutes + ":" + WorldScene.code.Seconds;
            txtHour.text = EnviroSkyMgr.instance.GetCurrentHour() + ":" + EnviroSkyMgr.instance.GetCurrentMinute();

            // A held water container toggles its sea-water model by whether it holds water. Any
            // other held item shows the ammo panel and hides the battery panel.
            if (Global.code.Player.weaponInHand)
            {
                if (Global.code.Player.weaponInHand.GetComponent<WaterContainer>())
                {
                    if (Global.code.Player.weaponInHand.GetComponent<WaterContainer>().amount > 0)
                    {
                        FPSPlayer.code.seaWaterModel.SetActive(true);
                    }
                    else
                    {
                        FPSPlayer.code.seaWaterModel.SetActive(false);
                    }
                }
                else
                {
                    batteryPanel.SetActive(false);
                    ammoPanel.SetActive(true);
                }
            }

            // Sweeps the fishing indicator between -119 and 87 at the rod's indicatorSpeed,
            // reversing at each end. For example, at speed 100 a full upward pass takes about 2.06
            // seconds.
            if (FishPenal.activeSelf && Global.code.Player.CurFishingRod)
            {
                if (isRise)
                {
                    // Overshoot past the bound is not clamped. The direction flips, and the next
                    // frame moves the indicator back.
                    tempYPos += Time.deltaTime * Global.code.Player.CurFishingRod.indicatorSpeed;
                    if (tempYPos >= 87)
                    {
                        isRise = false;
                    }
                }
                else
                {
                    tempYPos -= Time.deltaTime * Global.code.Player.CurFishingRod.indicatorSpeed;
                    if (tempYPos <= -119)
                    {
                        isRise = true;
                    }
                }

                // Only y changes; x and z follow the target, so the indicator slides along the
                // target's column.
                FishIndicator.localPosition = new Vector3(
                    FishTarget.localPosition.x,
                    tempYPos,
                    FishTarget.localPosition.z);
            }

            // While the vehicle tips are visible, the bars and speed are fed from the driven
            // object, or from the helicopter when nothing is driven.
            if (VehicleGroup.activeSelf)
            {
                // The fuel bar updates only when its object is active and the vehicle has a tank;
                // durability always comes from the vehicle's building piece.
                if (Global.code.Player.drivingObject)
                {
                    if (VehicleFuelBarObj.activeSelf && Global.code.Player.drivingObject.M_Tank)
                    {
                        VehicleFuelBar.fillAmount = Global.code.Player.drivingObject.M_Tank.FuelAmount /
                                                    Global.code.Player.drivingObject.M_Tank.MaxFualAmount;
                        VehicleFueTxt.text =
                            Global.code.Player.drivingObject.M_Tank.FuelAmount.ToString("f2") + "L";
                    }

                    VehicleHealBar.fillAmount = Global.code.Player.drivingObject.M_BuildingPiece.Durability /
                                                Global.code.Player.drivingObject.M_BuildingPiece
                                                    .MaxDurability;
                    if (Global.code.Player.drivingObject.EngineOn)
                    {
                        // Speed text is the rigidbody speed times 10 with one decimal. For
                        // example, 3.25 gives "32.5"; with the engine off it shows "0".
                        VehicleSpeedTxt.text = (Global.code.Player.drivingObject.Rigid.velocity.magnitude * 10)
                            .ToString("f1");
                    }
                    else
                    {
                        VehicleSpeedTxt.text = "0";
                    }
                }
                else if (Global.code.Player.CurHelicopter)
                {
                    // The helicopter path reads its tank without a null check, so CurHelicopter
                    // must have M_Tank set.
                    VehicleFuelBar.fillAmount = Global.code.Player.CurHelicopter.M_Tank.FuelAmount /
                                                Global.code.Player.CurHelicopter.M_Tank.MaxFualAmount;
                    VehicleFueTxt.text =
                        Global.code.Player.CurHelicopter.M_Tank.FuelAmount.ToString("f2") + "L";

                    VehicleHealBar.fillAmount = Global.code.Player.CurHelicopter.M_BuildingPiece.Durability /
                                                Global.code.Player.CurHelicopter.M_BuildingPiece.MaxDurability;
                    if (Global.code.Player.CurHelicopter.EngineOn)
                    {
                        VehicleSpeedTxt.text = (Global.code.Player.CurHelicopter.Rigid.velocity.magnitude * 10)
                            .ToString("f1");
                    }
                    else
                    {
                        VehicleSpeedTxt.text = "0";
                    }
                }

                // Opening any GUI hides the vehicle tips, and the branch below shows them again
                // once the GUI closes while still driving.
                if (Global.code.OnGUI)
                {
                    VehicleGroup.SetActive(false);
                }
            }
            else if (Global.code.Player.CurHelicopter || Global.code.Player.drivingObject)
            {
                // Re-shows the group without re-choosing the sub-group, so whichever boat, sail or
                // helicopter group was last set stays visible.
                if (!Global.code.OnGUI)
                {
                    VehicleGroup.SetActive(true);
                }
            }

            // The heat fill reads CurHMG, which ShowHWTips sets when it activates WeaponTips.
            if (HWControllingTips.activeSelf && WeaponTips.activeSelf)
            {
                HeatIndicator.fillAmount = CurHMG.Heat / CurHMG.MaxHeat;
            }

            // The sleep panel shows while anyone is ready to sleep and no GUI is open; the text
            // compares ready players with all player dummies.
            if (Mainframe.code.M_GlobalData)
            {
                SleepPenal.SetActive(Mainframe.code.M_GlobalData.ReadyToSleepPeople.Count > 0 && !Global.code.OnGUI);
                if (SleepPenal.activeSelf)
                {
                    // For example, 2 ready out of 4 dummies renders "(2/4".
                    SleepPeopleCountTxt.text =
                        string.Format("({0}/{1}",
                            Mainframe.code.M_GlobalData.ReadyToSleepPeople.Count,
                            WorldScene.code.allPlayerDummies.items.Count);
                }
            }

            RefreshRepairUI();
            RefreshBuildingStorageUI();
            CalculateQuickSlotIndex();
        }

        // The tooltip panel follows the mouse every frame, even while it is hidden.
        if (tooltipPanel != null)
        {
            tooltipPanel.transform.position = Input.mousePosition;
        }

        // Places the item info panel 60 pixels below the cursor, then flips it when it would leave
        // the screen. pos and size are read once after the first placement.
        if (infoPanel.gameObject.activeSelf)
        {
            infoPanel.position = Input.mousePosition - new Vector3(0, 60, 0);
            Vector3 pos = infoPanel.position;
            Vector2 size = infoPanel.GetComponent<RectTransform>().sizeDelta;
            var height = size.y;

            // Right-edge overflow shifts the panel one width left. For example, width 1920, cursor
            // x 1800 and panel width 300 give 2100 ≥ 1920, so x becomes 1500.
            if (pos.x + size.x >= Screen.width)
            {
                infoPanel.position = new Vector2(pos.x - size.x, pos.y); // Move window left
            }

            // Bottom overflow moves the panel up by its height plus the 60-pixel offset, placing
            // it above the cursor.
            if (pos.y - height < 0)
            {
                infoPanel.position = new Vector2(pos.x, pos.y + height + 60); // Move window up
            }

            // When both overflows apply, this final assignment combines both shifts and overrides
            // the single-axis moves above.
            if (pos.x + size.x >= Screen.width && pos.y - height < 0)
            {
                infoPanel.position = new Vector2(pos.x - size.x, pos.y + height + 60); // Move window left and up
            }
        }

        // These three run outside the player guard, so each checks its own networking
        // preconditions.
        UpdateVoiceChatMicrophoneIndicator();
        UpdateVoiceChatSpeakerIndicators();
        UpdateChatTyping();
    }

    /// <summary>
    /// Starts the hit-marker effect, passing 1 to StartTask.
    /// </summary>
    public void ShowHitEnemyInfo()
    {
        HitEnemySymbol.StartTask(1);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// ratio is the bar's fill, expected in the 0–1 range.
    /// </summary>
    public void ShowInteractionBar(float ratio, string interactText = "")
    {
        if (!InteractBarRoot.gameObject.activeSelf)
        {
            InteractBarRoot.gameObject.SetActive(true);
        }

        InteractBar.fillAmount = ratio;
        textInteract.text = interactText;
    }

    /// <summary>
    /// Reaches the bar through Global.code.uiCombat, which refers to the same HUD instance when
    /// only one exists.
    /// </summary>
    public void HideInteractionBar()
    {
        if (Global.code.uiCombat.InteractBarRoot.gameObject.activeSelf)
        {
            Global.code.uiCombat.InteractBarRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the hover info for an item, or for a building piece when the item is null. Prices
    /// appear only for sellable items, and needhideBtn hides the action buttons.
    /// </summary>
    public void ShowInfo(Item item, BuildingPiece buildingPiece = null, bool needhideBtn = false)
    {
        infoPanel.gameObject.SetActive(true);

        if (item)
        {
            txtItemName.text = item.GetDisplayName();
            txtItemDescription.text = item.GetDisplayDescription();
            // The price row is the text's parent object, so it is hidden as a whole for items that
            // cannot be sold.
            if (item.canBeSold)
            {
                txtItemValue.text = item.GetPrice().ToString();
                txtItemValue.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                txtItemValue.transform.parent.gameObject.SetActive(false);
            }
        }
        else if (buildingPiece)
        {
            txtItemName.text = buildingPiece.DisplayName;
            txtItemDescription.text = buildingPiece.DisplayDescription;
            txtItemValue.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            // With neither argument only the name is cleared; the description and price row keep
            // their previous contents.
            txtItemName.text = "";
        }

        BtnGroup.SetActive(!needhideBtn);
    }

    public void HideInfo()
    {
        infoPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Spawns a buff notice with text, an optional icon and an optional sound. The GameObject is
    /// returned so callers can remove persistent notices themselves.
    /// </summary>
    public GameObject AddBuffHint(string str, Sprite sprite, AudioClip clip, bool DontDestroy = false)
    {
        var tmp = Instantiate(buffHint);
        // Removing DestroyThis keeps the notice on screen until the caller destroys the returned
        // object.
        if (DontDestroy)
        {
            Destroy(tmp.GetComponent<DestroyThis>());
        }

        tmp.SetParent(buffHintGroup);
        tmp.GetChild(0).GetComponent<Text>().text = str;
        tmp.localScale = Vector3.one;
        if (sprite)
        {
            tmp.GetComponent<Image>().sprite = sprite;
            tmp.GetComponent<Image>().enabled = true;
        }
        else
        {
            tmp.GetComponent<Image>().enabled = false;
        }

        tmp.gameObject.SetActive(true);
        if (clip)
        {
            RM.code.PlayOneShot(clip);
        }

        // Returned after activation, so the caller gets a visible, parented notice.
        return tmp.gameObject;
    }
    /// <summary>
    /// Appends a craftable to the wishlist unless it already holds 10 entries; at 10, the call does
    /// nothing, with no hint or sound.
    /// </summary>
    public void AddWishlist(Craftable craftable, bool isResearchItem)
    {
        if (wishlist.Count < 10)
        {
            var tmp = new WishlistItem();
            tmp.craftable = craftable;
            tmp.isResearchItem = isResearchItem;
            // Id comes from the Item component first, then BuildingPiece. A craftable with neither
            // keeps the WishlistItem's default Id.
            if (craftable.GetComponent<Item>())
            {
                tmp.Id = craftable.GetComponent<Item>().ItemID;
            }
            else if (craftable.GetComponent<BuildingPiece>())
            {
                tmp.Id = craftable.GetComponent<BuildingPiece>().BuildingID;
            }

            wishlist.Add(tmp);
            Global.code.uiCombat.AddBuffHint(Global.code.Player.MyBuildController.AddToWishList.GetLocalizedString(), null, RM.code.sndAddWishlist);
            RefreshWishlist();
        }
    }
    /// <summary>
    /// Removes an exact entry if present, then rebuilds the icons either way.
    /// </summary>
    public void RemoveWishlist(WishlistItem item)
    {
        if (wishlist.Contains(item))
        {
            wishlist.Remove(item);
        }

        RefreshWishlist();
    }
    /// <summary>
    /// Removes the first wishlist entry matching the given object, with the completion sound. Items
    /// match by ItemID against the stored Id; building pieces match by BuildingID against the
    /// entry's craftable.
    /// </summary>
    public void RemoveWishlistByName(GameObject item)
    {
        // Each removal is followed at once by break or return, which is required because
        // continuing a foreach over a modified List throws.
        foreach (var temp in wishlist)
        {
            if (item.GetComponent<Item>())
            {
                if (temp.Id == item.GetComponent<Item>().ItemID)
                {
                    wishlist.Remove(temp);
                    RM.code.PlayOneShot(RM.code.sndCompleteWishlist);
                    RefreshWishlist();
                    break;
                }

            }

            // Entries whose craftable has no BuildingPiece are skipped on this path.
            if (item.GetComponent<BuildingPiece>())
            {
                if (temp.craftable.GetComponent<BuildingPiece>())
                {
                    if (item.GetComponent<BuildingPiece>().BuildingID == temp.craftable.GetComponent<BuildingPiece>().BuildingID)
                    {
                        wishlist.Remove(temp);
                        RM.code.PlayOneShot(RM.code.sndCompleteWishlist);
                        RefreshWishlist();
                        return;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds the wishlist icons from the list, then sets their detail level from whether
    /// inventory, workstation or building UI is open.
    /// </summary>
    public void RefreshWishlist()
    {
        foreach (Transform temp in wishlistGroup)
        {
            // Destroy takes effect at frame end, so the old icons are still children when
            // SimplifyWishlist runs below, and it updates them too.
            Destroy(temp.gameObject);
        }

        foreach (var temp in wishlist)
        {
            if (temp != null)
            {
                var tempIcon = Instantiate(wishlistIcon);
                tempIcon.SetParent(wishlistGroup);
                tempIcon.GetComponent<WishlistIcon>().Initiate(temp);
                tempIcon.localScale = Vector3.one;
            }
        }

        // Details are hidden whenever any of the three crafting-related windows is open.
        Global.code.uiCombat.SimplifyWishlist(Global.code.uiInventory.gameObject.activeSelf ||
                                        Global.code.uiWorkstation.gameObject.activeSelf ||
                                        Global.code.uiBuilding.gameObject.activeSelf);
    }

    /// <summary>
    /// The gun and mortar types share the weapon tips and heat bar. The search light shows only
    /// the light tips, and CurHMG is left unchanged for it.
    /// </summary>
    public void ShowHWTips(HWType hWType, HeavyWeaponController heavyWeaponController)
    {
        // Opens the heavy-weapon tips and picks weapon or light tips by type. Types not listed
        // leave the sub-groups as they were.
        if (!HWControllingTips.activeSelf)
        {
            HWControllingTips.SetActive(true);
        }

        switch (hWType)
        {
            case HWType.HMG:
            case HWType.FAAGun:
            case HWType.HMGWood:
            case HWType.HMGMetal:
            case HWType.Mortar:
                WeaponTips.SetActive(true);
                LightTips.SetActive(false);
                CurHMG = heavyWeaponController;
                // The exit sprite is looked up from the current binding on each call, so a rebound
                // key appears the next time the tips open.
                HMGExitTxt.sprite = InputManager.Instance.GetSpriteForKeycode(
                    InputManager.Instance.InteractSecondaryKeyAction.keyCode);
                break;
            case HWType.SearchLight:
                WeaponTips.SetActive(false);
                LightTips.SetActive(true);
                SearchLightExitTxt.sprite =
                    InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.InteractSecondaryKeyAction
                                                                  .keyCode);
                break;
        }
    }

    /// <summary>
    /// Hides the heavy-weapon tips if they are showing.
    /// </summary>
    public void HideHWTips()
    {
        if (HWControllingTips.activeSelf)
        {
            HWControllingTips.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the two-key or the four-key boat tips and clears the sail, normal-boat and helicopter
    /// groups. needFB picks the four-key layout.
    /// </summary>
    public void ShowBoatTips(bool needFB = false)
    {
        if (!VehicleGroup.activeSelf)
        {
            VehicleGroup.SetActive(true);
        }

        TwoGroup.SetActive(false);
        FourGroup.SetActive(false);
        SailBoatGroup.SetActive(false);
        NomalBoatGroup.SetActive(false);
        HelicopetorGroup.SetActive(false);

        if (needFB)
        {
            FourGroup.SetActive(true);
        }
        else
        {
            TwoGroup.SetActive(true);
        }
    }

    /// <summary>
    /// Sets the sail-boat key sprites from the current bindings, then shows only the sail-boat
    /// group, with either the controller or the passenger sub-group.
    /// </summary>
    public void ShowSailBoatTips(bool isController)
    {
        SailControlTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BoatSailControlKeyAction.keyCode);
        SailLeftTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BoatSailRotateLeftKeyAction.keyCode);
        SailRightTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BoatSailRotateRightKeyAction.keyCode);
        SailBoatLeftTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveLeftKeyAction.keyCode);
        SailBoatRightTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveRightKeyAction.keyCode);
        SailBoatExitTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.InteractSecondaryKeyAction.keyCode);

        if (!VehicleGroup.activeSelf)
        {
            VehicleGroup.SetActive(true);
        }

        TwoGroup.SetActive(false);
        FourGroup.SetActive(false);
        NomalBoatGroup.SetActive(false);
        SailBoatGroup.SetActive(true);
        SailControllerGroup.SetActive(false);
        HelicopetorGroup.SetActive(false);
        PassengerGroup.SetActive(false);

        // Controllers see the sail controls; other occupants see the passenger group.
        if (isController)
        {
            SailControllerGroup.SetActive(true);
        }
        else
        {
            PassengerGroup.SetActive(true);
        }

        // Sail boats hide the fuel bar, so Update skips the fuel fill for them.
        VehicleFuelBarObj.SetActive(false);
    }

    /// <summary>
    /// Shows the motor-boat key tips. The fuel bar is visible only when the driven object has a
    /// tank, so Global.code.Player.drivingObject must be set before this call.
    /// </summary>
    public void ShowNomalBoatTips()
    {
        BoatForwardTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveForwardKeyAction.keyCode);
        BoatBackwardTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveBackwardKeyAction.keyCode);
        BoatLeftTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveLeftKeyAction.keyCode);
        BoatRightTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveRightKeyAction.keyCode);
        BoatBoostTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BoatBoostKeyAction.keyCode);
        BoatExitTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.InteractSecondaryKeyAction.keyCode);

        if (!VehicleGroup.activeSelf)
        {
            VehicleGroup.SetActive(true);
        }

        TwoGroup.SetActive(false);
        FourGroup.SetActive(false);
        SailBoatGroup.SetActive(false);
        HelicopetorGroup.SetActive(false);
        NomalBoatGroup.SetActive(true);


        // The tank reference converts to bool through UnityEngine.Object, so a missing tank hides
        // the bar.
        VehicleFuelBarObj.SetActive(Global.code.Player.drivingObject.M_Tank);
    }

    public void HideVehicleTips()
    {
        if (VehicleGroup.activeSelf)
        {
            VehicleGroup.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the helicopter key tips and always enables the fuel bar, which Update fills from
    /// CurHelicopter.
    /// </summary>
    public void ShowHelicoperPenal()
    {
        HelicoperForwardTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveForwardKeyAction.keyCode);
        HelicoperBackwardTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveBackwardKeyAction.keyCode);
        HelicoperLeftTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveLeftKeyAction.keyCode);
        HelicoperRightTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveRightKeyAction.keyCode);
        HelicoperExitTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.InteractSecondaryKeyAction.keyCode);

        if (!VehicleGroup.activeSelf)
        {
            VehicleGroup.SetActive(true);
        }

        TwoGroup.SetActive(false);
        FourGroup.SetActive(false);
        SailBoatGroup.SetActive(false);
        HelicopetorGroup.SetActive(true);
        NomalBoatGroup.SetActive(false);

        VehicleFuelBarObj.SetActive(true);
    }

    /// <summary>
    /// Re-reads every sail and motor-boat key sprite from the current bindings without changing
    /// which groups are visible, for use after keys are rebound.
    /// </summary>
    public void FreshBoatKeyBinding()
    {
        SailControlTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BoatSailControlKeyAction.keyCode);
        SailLeftTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BoatSailRotateLeftKeyAction.keyCode);
        SailRightTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BoatSailRotateRightKeyAction.keyCode);
        SailBoatLeftTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveLeftKeyAction.keyCode);
        SailBoatRightTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveRightKeyAction.keyCode);
        SailBoatExitTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.InteractSecondaryKeyAction.keyCode);

        BoatForwardTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveForwardKeyAction.keyCode);
        BoatBackwardTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveBackwardKeyAction.keyCode);
        BoatLeftTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveLeftKeyAction.keyCode);
        BoatRightTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.MoveRightKeyAction.keyCode);
        BoatBoostTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BoatBoostKeyAction.keyCode);
        BoatExitTxt.sprite =
            InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.InteractSecondaryKeyAction.keyCode);
    }

    /// <summary>
    /// Hides the shared vehicle group, the same as HideVehicleTips.
    /// </summary>
    public void HideHelicoperPenal()
    {
        if (VehicleGroup.activeSelf)
        {
            VehicleGroup.SetActive(false);
        }
    }

    /// <summary>
    /// Toggles each wishlist icon's BGDetails. simplify true hides the details.
    /// </summary>
    public void SimplifyWishlist(bool simplify)
    {
        foreach (Transform temp in wishlistGroup)
        {
            temp.GetComponent<WishlistIcon>().BGDetails.SetActive(!simplify);
        }
    }


    /// <summary>
    /// Shows the wire panel; HideWirePenal closes it again.
    /// </summary>
    public void ShowWirePenal()
    {
        WirePenal.SetActive(true);
    }

    public void HideWirePenal()
    {
        if (WirePenal.activeSelf)
        {
            WirePenal.SetActive(false);
        }
    }


    /// <summary>
    /// Shows or hides the electric-object panel and sets its controls. Only one of the install and
    /// remove battery buttons is ever active, chosen by hasBattery.
    /// </summary>
    public void ToggleElectricObjPenal(bool open, bool hasBattery, bool needToogle = false)
    {
        if (open)
        {
            if (!ElectricObjPenal.activeSelf)
            {
                ElectricObjPenal.SetActive(true);
            }
        }
        else
        {
            if (ElectricObjPenal.activeSelf)
            {
                ElectricObjPenal.SetActive(false);
            }
        }

        // The toggle group follows needToogle on every call, even when the panel is being closed.
        ToggleGroup.SetActive(needToogle);
        ReamoveBattery.SetActive(hasBattery);
        InstallBattery.SetActive(!hasBattery);
    }

    /// <summary>
    /// Shows the location's name and faction. Non-player factions are coloured red, the player's
    /// faction is white, and locations without a faction show the neutral label with no icon.
    /// </summary>
    public void ShowLocationPenal(Location location)
    {
        txtLocationName.text = location.DisplayName.GetLocalizedString();
        tempFaction = location.GetFaction();
        if (tempFaction)
        {
            iconLocationFaction.gameObject.SetActive(true);
            iconLocationFaction.sprite = tempFaction.Icon;
            txtLocationFaction.text = tempFaction.FactionName.GetLocalizedString();
            // Any faction ID other than Player counts as foreign here, including factions that are
            // not enemies.
            if (tempFaction.FactionID != FactionType.Player)
            {
                txtLocationFaction.color = Color.red;
            }
            else
            {
                txtLocationFaction.color = new Color(1, 1, 1, 1);
            }
        }
        else
        {
            iconLocationFaction.gameObject.SetActive(false);
            txtLocationFaction.text = Global.code.Player.MyBuildController.Neutral.GetLocalizedString();
            txtLocationFaction.color = new Color(1, 1, 1, 1);
        }

        if (!locationPanel.activeSelf)
        {
            locationPanel.SetActive(true);
        }
    }

    public void HideLocationPenal()
    {
        if (locationPanel.activeSelf)
        {
            locationPanel.SetActive(false);
        }
    }


    /// <summary>
    /// Shows the metal-detector panel if it is hidden.
    /// </summary>
    public void ShowMetalDetectorPenal()
    {
        if (!MetalDetectorPenal.activeSelf)
        {
            MetalDetectorPenal.SetActive(true);
        }
    }

    public void HideMetalDetectorPenal()
    {
        if (MetalDetectorPenal.activeSelf)
        {
            MetalDetectorPenal.SetActive(false);
        }
    }

    /// <summary>
    /// Sprite for the headlight key, refreshed from the binding each time the panel opens.
    /// </summary>
    [SerializeField]
    private Image HeadLightBtn;

    /// <summary>
    /// Refreshes the key sprite before showing, so a rebound light key is reflected.
    /// </summary>
    public void ShowHeadLightPenal()
    {
        HeadLightBtn.sprite = InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.LightKeyAction.keyCode);
        if (!HeadLightPenal.activeSelf)
        {
            HeadLightPenal.SetActive(true);
        }
    }

    public void HideHeadLightPenal()
    {
        if (HeadLightPenal.activeSelf)
        {
            HeadLightPenal.SetActive(false);
        }
    }

    /// <summary>
    /// Shows a hint with the sprite for keyCode and the given text; the panel stays up until
    /// HideHintWithKeycodePenal.
    /// </summary>
    public void ShowHintWithKeycodePenal(KeyCode keyCode, string content)
    {
        KeyCodePicture.sprite = InputManager.Instance.GetSpriteForKeycode(keyCode);
        KeyCodePictureTxt.text = content;

        HintWithKeycodePenal.SetActive(true);
    }

    public void HideHintWithKeycodePenal()
    {
        HintWithKeycodePenal.SetActive(false);
    }

    /// <summary>
    /// Starts a fishing round by placing the target at a random height, resetting the indicator to
    /// the bottom and setting it to rise.
    /// </summary>
    public void ShowFishPenal()
    {
        // Integer Random.Range excludes its upper bound, so the target's y is a whole number from
        // -110 to 76.
        FishTarget.localPosition = new Vector3(FishTarget.localPosition.x, UnityEngine.Random.Range(-110, 77), FishTarget.localPosition.z);
        // -119 matches the lower bound of the sweep in Update, so each round starts at the bottom
        // moving up.
        FishIndicator.localPosition = new Vector3(FishTarget.localPosition.x, -119, FishTarget.localPosition.z);
        tempYPos = FishIndicator.localPosition.y;
        isRise = true;
        if (!FishPenal.activeSelf)
        {
            FishPenal.SetActive(true);
        }
    }

    public void HideFishPenal()
    {
        if (FishPenal.activeSelf)
        {
            FishPenal.SetActive(false);
        }
    }

    /// <summary>
    /// Closes the fishing panel and scores the timing: 0 when the indicator is within 16 units of
    /// the target, -1 when below, 1 when above. A miss also shows a red hint.
    /// </summary>
    public int IfGetFish()
    {
        HideFishPenal();
        // For example, with the target at 20, an indicator at 0 is below 4 and returns -1, at 40
        // it is within 36 and returns 0, and at 40.5 it returns 1.
        if (FishIndicator.localPosition.y < FishTarget.localPosition.y - 16)
        {
            AddHint(Global.code.Player.MyBuildController.SmallForce.GetLocalizedString(), Color.red);
            return -1;
        }
        else if (FishIndicator.localPosition.y > FishTarget.localPosition.y + 16)
        {
            AddHint(Global.code.Player.MyBuildController.LargeForce.GetLocalizedString(), Color.red);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Creates a map marker of the given type under BuoyRoot, tints it and records it in Buoys.
    /// Buoy and Flag use the same prefab.
    /// </summary>
    public Transform AddMarker(Color _color, MarkerType buoyType, string playerName = "")
    {
        Transform tempTransform = null;
        if (buoyType == MarkerType.DeathBox)
        {
            // Death-box markers also show the owner's name in their PlayerName child.
            tempTransform = Utility.Instantiate(DeathBoxSeed, BuoyRoot);
            tempTransform.Find("PlayerName").GetComponent<Text>().text = playerName;
        }
        else if (buoyType == MarkerType.Storage)
        {
            tempTransform = Utility.Instantiate(StoragehBoxSeed, BuoyRoot);
        }
        else if (buoyType == MarkerType.Boat)
        {
            tempTransform = Utility.Instantiate(RaftFlagSeed, BuoyRoot);
        }
        else if (buoyType == MarkerType.Fishnet)
        {
            tempTransform = Utility.Instantiate(FishnetSeed, BuoyRoot);
        }
        else if (buoyType == MarkerType.Buoy || buoyType == MarkerType.Flag)
        {
            tempTransform = Utility.Instantiate(BuoySeed, BuoyRoot);
        }

        tempTransform.GetComponent<Image>().color = _color;

        // Each marker is a fresh instance, so this check only guards against adding the same
        // transform twice.
        if (!Buoys.Contains(tempTransform))
        {
            Buoys.Add(tempTransform);
        }

        return tempTransform;
    }


    /// <summary>
    /// Forgets the marker and destroys its object. A transform that is already destroyed is still
    /// removed from the list.
    /// </summary>
    public void RemoveBuoy(Transform temp)
    {
        if (Buoys.Contains(temp))
        {
            Buoys.Remove(temp);
        }

        if (temp)
        {
            Destroy(temp.gameObject);
        }
    }

    /// <summary>
    /// Recolours a marker created by AddMarker.
    /// </summary>
    public void ChangeBuoyColor(Transform temp, Color _color)
    {
        temp.GetComponent<Image>().color = _color;
    }

    /// <summary>
    /// Spawns a name label for another player and tracks it for RemoveDummyName.
    /// </summary>
    public Transform AddDummyNameHint(string name)
    {
        Transform tempTransform = null;
        tempTransform = Utility.Instantiate(DummyNameSeed, DummyNameRoot);
        tempTransform.GetComponent<Text>().text = name;
        if (!DummyNames.Contains(tempTransform))
        {
            DummyNames.Add(tempTransform);
        }

        return tempTransform;
    }

    /// <summary>
    /// Untracks and destroys a name label created by AddDummyNameHint.
    /// </summary>
    public void RemoveDummyName(Transform temp)
    {
        if (DummyNames.Contains(temp))
        {
            DummyNames.Remove(temp);
        }

        if (temp)
        {
            Destroy(temp.gameObject);
        }
    }

    /// <summary>
    /// Opens the squad panel with its name and member list. The function button gets a single
    /// handler that dismisses the team for the leader and leaves it for anyone else.
    /// </summary>
    public void ShowSqaudInfo(string sqaudName, List<string> sqaudNames, bool isLeader)
    {
        SquadPenal.SetActive(true);
        SquadName.text = sqaudName;
        RefreshSqaudInfo(sqaudNames);
        // Clearing listeners first stops earlier calls from stacking handlers, which would
        // otherwise run both dismiss and leave.
        SquadFuctionBtn.onClick.RemoveAllListeners();
        if (isLeader)
        {
            SquadFuctionBtnTxt.text = "解散队伍";
            SquadFuctionBtn.onClick.AddListener(() =>
            {
                Debug.Log("解散队伍");
                DismissTeam();
            });
        }
        else
        {
            SquadFuctionBtnTxt.text = "离开队伍";
            SquadFuctionBtn.onClick.AddListener(() =>
            {
                Debug.Log("离开队伍");
                LeaveTeam();
            });
        }
    }

    public void HideSqaudPenal()
    {
        SquadPenal.SetActive(false);
    }

    /// <summary>
    /// Forwards to the global data's DismissTeam.
    /// </summary>
    private void DismissTeam()
    {
        Mainframe.code.M_GlobalData.DismissTeam();
    }

    private void LeaveTeam()
    {
        Mainframe.code.M_GlobalData.LeaveTeam();
    }

    /// <summary>
    /// Shows an invitation with accept and refuse callbacks. Both buttons are cleared first, so
    /// only the latest invitation's actions run.
    /// </summary>
    public void ShowQuestionPenal(string inveterName, string sqaudName, Action acceptAction, Action refuseAction)
    {
        QuadQuestionPenal.SetActive(true);
        QuestionTxt.text = inveterName + " invite you join " + sqaudName;
        // Each callback is wrapped in a lambda, so null actions fail only when their button is
        // clicked.
        AcceptBtn.onClick.RemoveAllListeners();
        RefuseBtn.onClick.RemoveAllListeners();
        AcceptBtn.onClick.AddListener(() => { acceptAction(); });
        RefuseBtn.onClick.AddListener(() => { refuseAction(); });
        Debug.Log(" inveterName " + inveterName);
    }

    public void HideQuestionPenal()
    {
        QuadQuestionPenal.SetActive(false);
    }

    /// <summary>
    /// Replaces the member list with one label per name. Destroyed children linger until frame end,
    /// after the new ones are added.
    /// </summary>
    public void RefreshSqaudInfo(List<string> names)
    {
        foreach (Transform temp in MemberRoot)
        {
            Destroy(temp.gameObject);
        }

        for (int i = 0; i < names.Count; i++)
        {
            var memberSeedObj = Instantiate(MemberSeed, MemberRoot);
            memberSeedObj.GetComponentInChildren<Text>().text = names[i];
        }
    }

    /// <summary>
    /// Sets the piece the storage tool targets. Re-targeting the same piece does nothing, and
    /// switching removes the old outline before the new piece gets one within 4 units.
    /// </summary>
    public void ShowBuildingStorageUI(BuildingPiece buildingPiece)
    {
        // Returning here avoids removing and re-adding the Outline every frame while the same
        // piece is looked at.
        if (S_CurrentLookingAtBuildingPiece && S_CurrentLookingAtBuildingPiece == buildingPiece)
        {
            return;
        }

        if (S_CurrentLookingAtBuildingPiece && S_CurrentLookingAtBuildingPiece.TryGetComponent<Outline>(out var outline))
        {
            Destroy(outline);
        }

        S_CurrentLookingAtBuildingPiece = buildingPiece;
        // Outline is added only when the piece is within 4 units. The group is activated
        // regardless, and RefreshBuildingStorageUI hides it again if the piece is too far away.
        if (SIsClose() && !S_CurrentLookingAtBuildingPiece.GetComponent<Outline>())
        {
            S_CurrentLookingAtBuildingPiece.gameObject.AddComponent<Outline>();
        }

        BuildingStorageGroup.SetActive(true);
    }

    /// <summary>
    /// Drops the storage target, removes its outline and hides the group.
    /// </summary>
    public void HideBuildingStorageUI()
    {
        if (S_CurrentLookingAtBuildingPiece)
        {
            if (S_CurrentLookingAtBuildingPiece.TryGetComponent<Outline>(out var outline))
            {
                Destroy(outline);
            }

            S_CurrentLookingAtBuildingPiece = null;
        }

        BuildingStorageGroup.SetActive(false);
    }

    /// <summary>
    /// Per-frame storage-tool flow. It finds the piece at the screen centre, rejects tables and
    /// ship utilities, and hides the UI when the piece is far, a building piece is selected for
    /// placement, or a GUI is open without a focused dialog. Holding right mouse then asks for
    /// recycle confirmation.
    /// </summary>
    private void RefreshBuildingStorageUI()
    {
        // The flow only runs while the held item's ID equals the building-storage item's ID.
        if (!IsPlayerbuildingStorage())
        {
            HideBuildingStorageUI();
            return;
        }

        FindMainCameraIfNotSet();
        // The ray goes through the screen centre, where the crosshair sits, from RPGCamera's
        // camera.
        Ray ray = RPGCamera.code.cam.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
        // Only the Building Piece layer is tested; trigger colliders are ignored.
        int mask = 1 << LayerMask.NameToLayer("Building Piece");

        //做射线检测
        if (!Physics.Raycast(ray, out var hit, float.MaxValue, mask, QueryTriggerInteraction.Ignore))
        {
            HideBuildingStorageUI();
            return;
        }

        Transform posHit = hit.transform;

        // A direct hit on a building piece takes priority; types O_Table and O_ShipUtilities are
        // never offered for storage.
        if (posHit.TryGetComponent<BuildingPiece>(out var tempPiece))
        {
            if (tempPiece.M_BuildingType != BuildType.O_Table && tempPiece.M_BuildingType != BuildType.O_ShipUtilities)
            {
                ShowBuildingStorageUI(tempPiece);
            }
        }

        // Otherwise the hit may be a damageable part whose mainObj carries the piece, and the same
        // type exclusions apply.
        if (!S_CurrentLookingAtBuildingPiece && posHit.TryGetComponent<DamageableBodyPart>(out var temppart))
        {
            if (temppart.mainObj.TryGetComponent<BuildingPiece>(out var child))
            {
                if (child.M_BuildingType != BuildType.O_Table && child.M_BuildingType != BuildType.O_ShipUtilities)
                {
                    ShowBuildingStorageUI(child);
                }
            }
        }

        // Checked after targeting because ShowBuildingStorageUI may just have changed the target.
        if (!SIsClose())
        {
            HideBuildingStorageUI();
            return;
        }

        // A piece selected in the build controller takes priority over storage.
        if (Global.code.Player.MyBuildController.M_SelectedPiece)
        {
            HideBuildingStorageUI();
            return;
        }

        // IsFocusedInteraction keeps the UI alive while this component's own confirmation dialog
        // is open.
        if (Global.code.OnGUI && !IsFocusedInteraction)
        {
            HideBuildingStorageUI();
            return;
        }

        if (!S_CurrentLookingAtBuildingPiece)
        {
            return;
        }

        // Object being unset means the piece has no network object to act on yet, so no action is
        // offered.
        if (!S_CurrentLookingAtBuildingPiece.Object)
        {
            return;
        }

        // GetMouseButton is true every held frame, so this check and the uiConfirmation test keep
        // only one dialog open at a time.
        if (Input.GetMouseButton(1) && S_CurrentLookingAtBuildingPiece)
        {
            if (uiConfirmation)
            {
                return;
            }

            StorageResult();
        }
    }

    /// <summary>
    /// Opens the recycle confirmation. On OK it adds a BuildingItem holding the piece and its Item
    /// component to the player's storage, despawns the piece through its RPC, plays the loot sound
    /// and hides the storage UI.
    /// </summary>
    private void StorageResult()
    {
        OpenConfirmationPenal(Global.code.Player.MyBuildController.Recycle.GetLocalizedString(), () =>
        {
            CloseConfirmationPenal();

            // The target is re-checked at confirm time, since it may have changed or been
            // destroyed while the dialog was open.
            if (S_CurrentLookingAtBuildingPiece)
            {
                var item = Utility.Instantiate(RM.code.BuildingItem);
                item.GetComponent<BuildingItem>()
                    .InitBuildingItem(S_CurrentLookingAtBuildingPiece, S_CurrentLookingAtBuildingPiece.GetComponent<Item>());
                Global.code.Player.playerStorage.AddItem(item, true, false);
                // The item is stored before the despawn, because the piece may no longer be valid
                // once it is despawned.
                S_CurrentLookingAtBuildingPiece.RPC_DespawnOutSide();
                
                RM.code.PlayOneShot(RM.code.sndLootCorpse);
                
                HideBuildingStorageUI();
            }
        });
    }

    /// <summary>
    /// True only when a held item exists and its ID equals the building-storage item's ID.
    /// </summary>
    private bool IsPlayerbuildingStorage()
    {
        if (Global.code.Player.weaponInHand &&
            Global.code.Player.weaponInHand._item.ItemID == RM.code.BuildingStorage.ItemID)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when a storage target exists and lies within 4 units of the RPGCamera transform.
    /// </summary>
    private bool SIsClose()
    {
        return S_CurrentLookingAtBuildingPiece && Vector3.Distance(S_CurrentLookingAtBuildingPiece.transform.position,
            RPGCamera.code.transform.position) <= 4;
    }

    /// <summary>
    /// Sets the repair target. The same piece does nothing, and a new piece replaces the old
    /// outline; the outline and repair group appear only within 4 units.
    /// </summary>
    public void ShowRefreshRepairUI(BuildingPiece buildingPiece)
    {
        if (currentLookingAtBuildingPiece && currentLookingAtBuildingPiece == buildingPiece)
        {
            return;
        }

        if (currentLookingAtBuildingPiece && currentLookingAtBuildingPiece.TryGetComponent<Outline>(out var outline))
        {
            Destroy(outline);
        }

        currentLookingAtBuildingPiece = buildingPiece;
        // Unlike the storage flow, a far target leaves the repair group untouched here;
        // RefreshRepairUI hides it.
        if (IsClose())
        {
            if (!currentLookingAtBuildingPiece.GetComponent<Outline>())
            {
                currentLookingAtBuildingPiece.gameObject.AddComponent<Outline>();
            }

            repairBuildingGroup.SetActive(true);
        }
    }

    /// <summary>
    /// Drops the repair target, removes its outline and hides the repair group.
    /// </summary>
    public void HideRepairUI()
    {
        if (currentLookingAtBuildingPiece)
        {
            if (currentLookingAtBuildingPiece.TryGetComponent<Outline>(out var outline))
            {
                Destroy(outline);
            }

            currentLookingAtBuildingPiece = null;
        }

        repairBuildingGroup.SetActive(false);
    }

    /// <summary>
    /// Per-frame repair-hammer flow. It targets the piece at the screen centre, shows the repair
    /// label when the piece is damaged, and turns half a second of held right mouse into a
    /// demolish.
    /// </summary>
    private void RefreshRepairUI()
    {
        if (!IsPlayerHoldingRepairTool())
        {
            HideRepairUI();
            return;
        }

        // Same raycast setup as the storage flow, but no building type is excluded from repair
        // targeting.
        FindMainCameraIfNotSet();
        Ray ray = RPGCamera.code.cam.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
        int mask = 1 << LayerMask.NameToLayer("Building Piece");

        if (!Physics.Raycast(ray, out var hit, float.MaxValue, mask, QueryTriggerInteraction.Ignore))
        {
            HideRepairUI();
            return;
        }

        Transform posHit = hit.transform;

        if (posHit.TryGetComponent<BuildingPiece>(out var tempPiece))
        {
            ShowRefreshRepairUI(tempPiece);
        }

        if (!currentLookingAtBuildingPiece && posHit.TryGetComponent<DamageableBodyPart>(out var temppart))
        {
            if (temppart.mainObj.TryGetComponent<BuildingPiece>(out var child))
            {
                ShowRefreshRepairUI(child);
            }
        }

        // Range and mode checks run after targeting, so a target just picked beyond 4 units is
        // dropped in the same frame.
        if (!IsClose())
        {
            HideRepairUI();
            return;
        }

        if (Global.code.Player.MyBuildController.M_SelectedPiece)
        {
            HideRepairUI();
            return;
        }

        if (Global.code.OnGUI && !IsFocusedInteraction)
        {
            HideRepairUI();
            return;
        }

        if (!currentLookingAtBuildingPiece)
        {
            return;
        }

        if (!currentLookingAtBuildingPiece.Object)
        {
            return;
        }

        // The repair label and group appear only while durability is below the maximum. For
        // example, 80 of 100 shows the text with "(80 / 100)".
        var durability = currentLookingAtBuildingPiece.Durability;
        var maxDurability = currentLookingAtBuildingPiece.MaxDurability;

        repairGroup.SetActive(durability < maxDurability);
        tmpRepairBuilding.transform.parent.gameObject.SetActive(durability < maxDurability);

        tmpRepairBuilding.text = string.Format("{0}{1} ({2} / {3})", Global.code.Player.MyBuildController.Repair.GetLocalizedString(),
            currentLookingAtBuildingPiece.DisplayName, durability, maxDurability);

        // Holding right mouse fills the demolish bar; releasing it resets the timer and hides the
        // bar.
        if (Input.GetMouseButton(1) && currentLookingAtBuildingPiece)
        {
            if (uiConfirmation)
            {
                return;
            }

            // Once a confirmed demolish is recorded in DemolishObj, holding right mouse no longer
            // starts another.
            if (DemolishObj != null)
            {
                return;
            }

            // The fill is timer / 0.5, computed before the timer grows, so 0.25 seconds held shows
            // a half-full bar.
            ShowInteractionBar(timer / 0.5f, Global.code.Player.MyBuildController.Demolish.GetLocalizedString());
            timer += Time.deltaTime;

            // At 0.5 seconds of continuous holding the demolish fires.
            if (timer >= 0.5f)
            {
                DemolishResult();
            }
        }
        else
        {
            // Releasing the button restarts the 0.5-second hold from zero.
            timer = 0;
            Global.code.uiCombat.HideInteractionBar();
        }
    }

    /// <summary>
    /// Tables that are neither foundation nor floor take 10000 damage at once. Every other piece
    /// first asks for confirmation and then takes the same damage.
    /// </summary>
    private void DemolishResult()
    {
        timer = 0;
        Global.code.uiCombat.HideInteractionBar();
        // This fast path only covers O_Table pieces without IsFoundation or IsFloor.
        if (currentLookingAtBuildingPiece.M_BuildingType == BuildType.O_Table &&
            currentLookingAtBuildingPiece.IsFoundation == false && currentLookingAtBuildingPiece.IsFloor == false)
        {
            currentLookingAtBuildingPiece.TakeDamage(new DamageInfo(10000, Global.code.Player.transform, true));
            HideRepairUI();
        }
        else
        {
            // The prompt joins the localized question, the piece name and "?".
            OpenConfirmationPenal(Global.code.Player.MyBuildController.SureDemolish.GetLocalizedString() + currentLookingAtBuildingPiece.DisplayName + "?", () =>
            {
                CloseConfirmationPenal();
                Debug.Log("currentLookingAtBuildingPiece " + currentLookingAtBuildingPiece);
                if (currentLookingAtBuildingPiece)
                {
                    // Recorded before the damage so the hold-to-demolish path stays blocked after
                    // a confirmed demolish.
                    DemolishObj = currentLookingAtBuildingPiece.gameObject;
                    currentLookingAtBuildingPiece.TakeDamage(new DamageInfo(10000, Global.code.Player.transform, true));
                    HideRepairUI();
                }
            });
        }
    }

    /**
     * <summary>
     * 查找主摄像机
     * </summary>
     */
    private void FindMainCameraIfNotSet()
    {
        // Reuses the cached camera unless it is unset or its GameObject is inactive, and re-reads
        // Camera.main in either case.
        if (!_mainCamera && Camera.main != null)
        {
            _mainCamera = Camera.main;
        }

        if (!_mainCamera.gameObject.activeSelf && Camera.main != null)
        {
            _mainCamera = Camera.main;
        }
    }

    //只有手持 钢铁锤 才开启
    private bool IsPlayerHoldingRepairTool()
    {
        // True only when the held item's ID equals the repair hammer's ID.
        if (Global.code.Player.weaponInHand &&
            Global.code.Player.weaponInHand._item.ItemID == RM.code.ReparingHammer.ItemID)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when a repair target exists and lies within 4 units of the RPGCamera transform.
    /// </summary>
    private bool IsClose()
    {
        return currentLookingAtBuildingPiece && Vector3.Distance(currentLookingAtBuildingPiece.transform.position,
            RPGCamera.code.transform.position) <= 4;
    }

    /// <summary>
    /// Creates a confirmation dialog under this HUD and returns it. The cancel callback only closes
    /// the focus state, and OK callers are expected to call CloseConfirmationPenal themselves, as
    /// StorageResult and DemolishResult do.
    /// </summary>
    public UIConfirmation OpenConfirmationPenal(string des, UnityAction actionOk)
    {
        // Freezing walking and mouse look keeps the view on the dialog; CloseConfirmationPenal
        // re-enables both.
        FPSPlayer.code.FPSWalkerComponent.enabled = false;
        FPSPlayer.code.MouseLookComponent.enabled = false;
        // Storing the instance lets the storage and repair flows see that a dialog already exists.
        uiConfirmation = Instantiate(RM.code.PrefabUIConfirmation, transform);
        uiConfirmation.Init(des, actionOk, "", () => { CloseConfirmationPenal(); });
        // Lets the storage and repair flows keep their target while the GUI is showing this
        // dialog.
        IsFocusedInteraction = true;
        if (interactionIndicatorRoot.gameObject.activeSelf)
        {
            interactionIndicatorRoot.gameObject.SetActive(false);
        }

        return uiConfirmation;
    }

    /// <summary>
    /// Restores movement, mouse look and the interaction indicator and clears the focus flag. The
    /// dialog object itself is not destroyed here.
    /// </summary>
    public void CloseConfirmationPenal()
    {
        FPSPlayer.code.FPSWalkerComponent.enabled = true;
        FPSPlayer.code.MouseLookComponent.enabled = true;
        if (!interactionIndicatorRoot.gameObject.activeSelf)
        {
            interactionIndicatorRoot.gameObject.SetActive(true);
        }

        IsFocusedInteraction = false;
    }

    /// <summary>
    /// Shows a drifting bottle's message with the same focus convention as the confirmation dialog.
    /// Closing runs actionOk and then CloseDriftingBottlePenal.
    /// </summary>
    public void OpenDriftingBottlePenal(string des, UnityAction actionOk)
    {
        DriftingBottleContent.text = des;
        FPSPlayer.code.FPSWalkerComponent.enabled = false;
        FPSPlayer.code.MouseLookComponent.enabled = false;
        IsFocusedInteraction = true;
        if (interactionIndicatorRoot.gameObject.activeSelf)
        {
            interactionIndicatorRoot.gameObject.SetActive(false);
        }

        // Clearing listeners first ensures only the current bottle's action runs on close.
        CloseDriftingBottlePenalBtn.onClick.RemoveAllListeners();
        CloseDriftingBottlePenalBtn.onClick.AddListener(() => { actionOk(); CloseDriftingBottlePenal(); });
        DriftingBottlePenal.SetActive(true);
    }

    public void CloseDriftingBottlePenal()
    {
        DriftingBottlePenal.SetActive(false);
        FPSPlayer.code.FPSWalkerComponent.enabled = true;
        FPSPlayer.code.MouseLookComponent.enabled = true;
        if (!interactionIndicatorRoot.gameObject.activeSelf)
        {
            interactionIndicatorRoot.gameObject.SetActive(true);
        }

        IsFocusedInteraction = false;
    }

    /// <summary>
    /// Opens the rename panel for a chest. The input starts with the chest's current name, or the
    /// interaction's display name when no custom name is set.
    /// </summary>
    public void OpenRenamePenal(ChestStorage chestStorage)
    {
        curChestStorage = chestStorage;

        // An empty ChestName means no custom name has been set yet.
        if (chestStorage.ChestName.Value != string.Empty)
        {
            inputField.text = chestStorage.ChestName.Value;
        }
        else
        {
            inputField.text = chestStorage.interaction.DisplayName;
        }

        IsFocusedInteraction = true;

        if (interactionIndicatorRoot.gameObject.activeSelf)
        {
            interactionIndicatorRoot.gameObject.SetActive(false);
        }

        FPSPlayer.code.FPSWalkerComponent.enabled = false;
        FPSPlayer.code.MouseLookComponent.enabled = false;
        renamePenal.SetActive(true);
    }

    /// <summary>
    /// Restores movement, mouse look and the interaction indicator, then forgets the chest and
    /// hides the panel.
    /// </summary>
    public void CloseRenamePenal()
    {
        FPSPlayer.code.FPSWalkerComponent.enabled = true;
        FPSPlayer.code.MouseLookComponent.enabled = true;
        IsFocusedInteraction = false;
        if (!interactionIndicatorRoot.gameObject.activeSelf)
        {
            interactionIndicatorRoot.gameObject.SetActive(true);
        }

        curChestStorage = null;
        renamePenal.SetActive(false);
    }

    /// <summary>
    /// Confirm handler. It sends the typed name through the chest's RPC and closes the panel; an
    /// empty input is sent unchanged.
    /// </summary>
    private void RenameChestStorage()
    {
        if (curChestStorage)
        {
            curChestStorage.RPC_ChangeNameOfChest(inputField.text);
        }

        CloseRenamePenal();
    }

    /// <summary>
    /// Shows the welding panel, opening it if needed, and replaces its text with the caller's
    /// progress string.
    /// </summary>
    public void ShowWeldingRepairProgress(string content)
    {
        if (!WeldingPenal.activeSelf)
        {
            WeldingPenal.SetActive(true);
        }

        WeldingBuildingDurabilityTxt.text = content;
    }

    public void HideWeldingPenal()
    {
        if (WeldingPenal.activeSelf)
        {
            WeldingPenal.SetActive(false);
        }
    }

    /// <summary>
    /// Selected quick slot. Setting it always calls RefreshQuickSlot, even when the value is
    /// unchanged.
    /// </summary>
    public int? QuickSlotIndex
    {
        get => _quickSlotSelectedIndex;
        set
        {
            _quickSlotSelectedIndex = value;
            RefreshQuickSlot();
        }
    }

    /// <summary>
    /// Item in the selected slot, or null when nothing is selected.
    /// </summary>
    public Item SelectedQuickSlotItem => QuickSlotIndex == null ? null : Global.code.Player.quickSlotStorage.GetItemAtIndex(QuickSlotIndex.Value);

    /// <summary>
    /// Right-click on a quick slot uses its item; empty slots pass null and are ignored.
    /// </summary>
    private void RightClickQuickSlot(UnityEngine.EventSystems.PointerEventData _, Item item)
    {
        if (!item) return;
        Global.code.Player.UseItem(item);
    }
    
    /// <summary>
    /// Validates the selection, then re-initialises each quick-slot UI child with its index and
    /// marks only the selected one. Called from Start, the index setter and the end of every drag.
    /// </summary>
    public void RefreshQuickSlot()
    {
        // Clears the selection when it points past the storage or at an empty slot. Assigning null
        // re-enters RefreshQuickSlot, whose check returns at once for null, so the recursion stops
        // after one level.
        void CheckQuickSlotIndex()
        {
            if (QuickSlotIndex == null)
            {
                return;
            }

            // Index out of range
            if (QuickSlotIndex >= Global.code.Player.quickSlotStorage.Items.Count)
            {
                QuickSlotIndex = null;
            }

            // Selected item has been removed
            if (QuickSlotIndex != null &&
                Global.code.Player.quickSlotStorage.GetItemAtIndex(QuickSlotIndex.Value) == null)
            {
                QuickSlotIndex = null;
            }
        }

        CheckQuickSlotIndex();
        // UI children and storage slots are paired by position, so child i shows storage slot i.
        for (int i = 0; i < quickSlotIconGroup.childCount; i++)
        {
            UIQuickSlot uiQuickSlot = quickSlotIconGroup.GetChild(i).GetComponent<UIQuickSlot>();
            uiQuickSlot.Init(Global.code.Player.quickSlotStorage, i);

            // Starting a drag shows the discard area for the dragged item, holsters a weapon being
            // dragged and refreshes the split and combine UI.
            uiQuickSlot.onBeginDragEvent.AddListener((_, item) =>
            {
                Global.code.uiInventory.ToggleDiscardItemArea(item);
            });
            uiQuickSlot.onBeginDragEvent.AddListener(UIItemSlotHelper.HolsterPlayerWeaponIfItemIsDragged);
            uiQuickSlot.onBeginDragEvent.AddListener(Global.code.uiInventory.RefreshSeparateCombinedItem);

            uiQuickSlot.onEndDragEvent.AddListener((_, _) =>
            {
                Global.code.uiInventory.ToggleDiscardItemArea(false);
            });

            uiQuickSlot.onPointerRightClickEvent.AddListener(RightClickQuickSlot);

            // A finished drag rebuilds the quick slots and the inventory, since the item may have
            // moved between them.
            uiQuickSlot.onEndDragEvent.AddListener((_, _) =>
            {
                RefreshQuickSlot();
                Global.code.uiInventory.Refresh();
            });

            // Comparing int? with int is false for null, so with no selection every slot is
            // deselected.
            if (QuickSlotIndex == i)
            {
                uiQuickSlot.Select();
            }
            else
            {
                uiQuickSlot.Deselect();
            }
        }
    }

    /// <summary>
    /// Cycles the selection to the next filled quick slot when the gamepad's east button is pressed
    /// this frame; without a gamepad it does nothing.
    /// </summary>
    private void CalculateQuickSlotIndex()
    {
        void UpdateQuickSlotSelectedIndexToNextQuickSlotItem()
        {
            var quickSlotStorage = Global.code.Player.quickSlotStorage;
            var quickSlotAmount = quickSlotStorage.Items.Count;

            // Index out of range
            if (QuickSlotIndex >= quickSlotAmount)
            {
                QuickSlotIndex = null;
            }

            // With no selection the search starts at slot 0, otherwise at the slot after the
            // current one.
            var newIndex = QuickSlotIndex == null ? 0 : QuickSlotIndex.Value + 1;
            // Scans up to two laps with wrap-around. For example, with 4 slots, index 2 selected,
            // slot 3 empty and slot 0 filled: i=3 is empty, i=4 maps to 0 and is selected. With no
            // filled slot the selection is left as it was.
            for (int i = newIndex; i < quickSlotAmount * 2; i++)
            {
                int curIndex = i % quickSlotAmount;
                if (quickSlotStorage.GetItemAtIndex(curIndex))
                {
                    QuickSlotIndex = curIndex;
                    return;
                }
            }
        }

        if (Gamepad.current == null) return;
        if (Gamepad.current.buttonEast.wasPressedThisFrame)
        {
            UpdateQuickSlotSelectedIndexToNextQuickSlotItem();
        }
    }

    /// <summary>
    /// Updates the tracked-quest label. A null quest hides it; otherwise the label is given the
    /// quest's display name and null.
    /// </summary>
    public void SetupCurrentTrackingQuestLabel(Quest quest)
    {
        if (!quest)
        {
            currentTrackingQuestLabel.gameObject.SetActive(false);
            return;
        }

        currentTrackingQuestLabel.Init(quest.DisplayName, null);
    }

    /// <summary>
    /// Moves a caller-made child into the right-side vertical layout, which then positions it.
    /// </summary>
    public void AddRightSideVerticalGroupChild(Transform child)
    {
        child.SetParent(rightSideVerticalGroup.transform);
    }

    /// <summary>
    /// Read-only access to the chat panel that UpdateChatTyping toggles.
    /// </summary>
    public UIInGameTextChat UIInGameTextChat => uiInGameTextChat;

    /// <summary>
    /// Called once from Start. It creates the local speaking indicator and hides the microphone
    /// indicator until the first per-frame update.
    /// </summary>
    private void InitVoiceChat()
    {
        InitSelfVoiceChatIndicator();
        InitMicroPhoneIndicator();
    }

    /// <summary>
    /// The local player's indicator is named after the player's character name.
    /// </summary>
    private void InitSelfVoiceChatIndicator()
    {
        _selfVoiceChatIndicator = Instantiate(pfVoiceChatIndicator, voiceChatPlayerSpeakingIndicatorsRoot);
        _selfVoiceChatIndicator.Init(Global.code.Player.CharacterName);
    }

    /// <summary>
    /// Handles SpeakerLinked by creating an indicator for the remote speaker. The name comes from
    /// the player in the current voice room; an empty nickname becomes "user " plus the actor
    /// number, and an unknown player leaves it empty.
    /// </summary>
    private void OnSpeakerCreated(Speaker speaker)
    {
        var indicatorEntity = Instantiate(pfVoiceChatIndicator, voiceChatPlayerSpeakingIndicatorsRoot);
        // Each speaker must be linked only once, because Dictionary.Add throws on a repeated key.
        _speakerVoiceChatIndicatorDict.Add(speaker, indicatorEntity);

        var clientState = Global.code.VoiceChatManager.FusionVoiceClient.Client.CurrentRoom;
        string nickName = string.Empty;
        // CurrentRoom may be null, and the null-conditional leaves playerState null in that case.
        var playerState = clientState?.GetPlayer(speaker.RemoteVoice.PlayerId, false);
        if (playerState != null)
        {
            nickName = playerState.NickName;
            if (string.IsNullOrEmpty(nickName))
            {
                nickName = "user " + playerState.ActorNumber;
            }
        }

        indicatorEntity.Init(nickName);

        // Unsubscribed only through removal of the dictionary entry; the handler looks the speaker
        // up before destroying anything.
        speaker.OnRemoteVoiceRemoveAction += OnRemoteVoiceRemove;
    }

    /// <summary>
    /// Destroys the indicator for a speaker whose remote voice went away. Unknown or null speakers
    /// are ignored.
    /// </summary>
    private void OnRemoteVoiceRemove(Speaker speaker)
    {
        if (speaker == null)
        {
            return;
        }

        if (!_speakerVoiceChatIndicatorDict.TryGetValue(speaker, out var indicatorEntity))
        {
            return;
        }

        _speakerVoiceChatIndicatorDict.Remove(speaker);
        Destroy(indicatorEntity.gameObject);
    }

    /// <summary>
    /// Shows each indicator only while its player is audible. Skipped without a network runner, in
    /// single-player, or without a voice client.
    /// </summary>
    private void UpdateVoiceChatSpeakerIndicators()
    {
        if (!Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner)
        {
            return;
        }

        if (Mainframe.code.GlobalNetworkingHelper.IsInSinglePlayerGameSession)
        {
            return;
        }

        var fusionVoiceClient = Global.code.VoiceChatManager.FusionVoiceClient;
        if (!fusionVoiceClient)
        {
            return;
        }

        // The local indicator follows the primary recorder's transmitting state.
        var isSelfSpeaking = fusionVoiceClient.PrimaryRecorder.IsCurrentlyTransmitting;
        _selfVoiceChatIndicator.gameObject.SetActive(isSelfSpeaking);

        // Iterates a copy so the dictionary can change without breaking the loop, and entries
        // removed since the copy are skipped by TryGetValue.
        var speakerEntityList = _speakerVoiceChatIndicatorDict.ToList();
        foreach (var entry in speakerEntityList)
        {
            if (!_speakerVoiceChatIndicatorDict.TryGetValue(entry.Key, out var indicatorEntity))
            {
                continue;
            }

            var isSpeakerSpeaking = entry.Key.IsPlaying;
            indicatorEntity.gameObject.SetActive(isSpeakerSpeaking);
        }
    }

    /// <summary>
    /// Starts hidden; UpdateVoiceChatMicrophoneIndicator decides visibility each frame afterwards.
    /// </summary>
    private void InitMicroPhoneIndicator()
    {
        voiceMicrophoneIndicatorRoot.SetActive(false);
    }

    /// <summary>
    /// Shows the microphone indicator when voice chat is enabled, the voice client has joined, and
    /// a recorder exists; in push-to-talk mode the talk key must also be held. The icon turns green
    /// while transmitting.
    /// </summary>
    private void UpdateVoiceChatMicrophoneIndicator()
    {
        if (!Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner)
        {
            return;
        }

        if (Mainframe.code.GlobalNetworkingHelper.IsInSinglePlayerGameSession)
        {
            return;
        }

        var fusionVoiceClient = Global.code.VoiceChatManager.FusionVoiceClient;
        if (!fusionVoiceClient)
        {
            return;
        }

        var isEnableVoice = Mainframe.code.SettingManager.EnableVoiceChat;
        var isConnectedToVoiceServer = false;
        var clientState = fusionVoiceClient.ClientState;
        // Only the Joined state counts as connected; connecting or disconnected states keep the
        // indicator hidden.
        if (clientState == Photon.Realtime.ClientState.Joined)
        {
            isConnectedToVoiceServer = true;
        }
        var recorder = fusionVoiceClient.PrimaryRecorder;
        // The recorder converts to bool through UnityEngine.Object, so a missing recorder hides
        // the indicator.
        var shouldDisplayMicrophoneIndicator = isEnableVoice && isConnectedToVoiceServer && recorder;
        var isPushToTalkMode = Mainframe.code.SettingManager.EnableVoiceChatPushToTalk;
        var isHoldingPushToTalkButton = InputManager.Instance.VoiceChatPushToTalkHold;
        // For example, with push-to-talk on and the key released, the indicator is hidden even
        // though voice is connected.
        if (isPushToTalkMode)
        {
            shouldDisplayMicrophoneIndicator &= isHoldingPushToTalkButton;
        }
        
        voiceMicrophoneIndicatorRoot.SetActive(shouldDisplayMicrophoneIndicator);
        if (!shouldDisplayMicrophoneIndicator)
        {
            return;
        }
        // Green needs both transmission enabled and an active transmission; otherwise the icon is
        // white.
        var isCurrentlyTransmitting = recorder.TransmitEnabled && recorder.IsCurrentlyTransmitting;
        imgMicrophoneStatus.color = isCurrentlyTransmitting ? Color.green : Color.white;
    }

    /// <summary>
    /// Toggles the text-chat input when Enter is pressed or the numpad Enter is released;
    /// single-player sessions and missing keyboards skip it.
    /// </summary>
    private void UpdateChatTyping()
    {
        if (Mainframe.code.GlobalNetworkingHelper.IsInSinglePlayerGameSession)
        {
            return;
        }

        if (Keyboard.current == null)
        {
            return;
        }

        if (Keyboard.current.enterKey.wasPressedThisFrame ||
            Keyboard.current.numpadEnterKey.wasReleasedThisFrame)
        {
            uiInGameTextChat.ToggleChatInput();
        }
    }

    /// <summary>
    /// Refreshes the ping readout; it is only meaningful while the player is a client in a game
    /// session.
    /// </summary>
    private void UpdateRTT()
    {
        var networkHelper = Mainframe.code.GlobalNetworkingHelper;
        if (!networkHelper.IsClientAndInGameSession)
        {
            return;
        }

        // The RTT in seconds is multiplied by 1000 and converted to int milliseconds. For example,
        // 0.1234 becomes 123, and 0.6 becomes 600, which is over the default 500 threshold and
        // drawn red.
        var rtt = Convert.ToInt32(networkHelper.InstantiatedNetworkRunner.GetPlayerRtt(Fusion.PlayerRef.None) * 1000d);
        tmpRTT.color = rtt > playerRttColorBadThreshold ? playerRttColorBad : playerRttColorNormal;
        tmpRTT.text = $"Ping: {rtt}ms";
    }

    /// <summary>
    /// Shows or hides the ping text and starts or stops the repeating UpdateRTT to match.
    /// </summary>
    public void ToggleNetworkStatusDisplay(bool isOn)
    {
        tmpRTT.gameObject.SetActive(isOn);
        if (isOn)
        {
            // The first update runs immediately, then repeats every playerRttUpdateInterval
            // seconds.
            InvokeRepeating(nameof(UpdateRTT), time: 0, repeatRate: playerRttUpdateInterval);
        }
        else
        {
            CancelInvoke(nameof(UpdateRTT));
        }
    }

    /// <summary>
    /// Turns the readout off without a network runner; otherwise it is on only for a client in a
    /// game session with network status display enabled in settings.
    /// </summary>
    private void UpdateNetworkStatusDisplay()
    {
        var networkHelper = Mainframe.code.GlobalNetworkingHelper;
        if (!Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner)
        {
            ToggleNetworkStatusDisplay(false);
            return;
        }

        ToggleNetworkStatusDisplay(
            networkHelper.IsClientAndInGameSession && Mainframe.code.SettingManager.EnableNetworkStatusDisplay);
    }
}
