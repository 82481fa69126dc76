/*
 * Acts as a scene-wide singleton hub that holds the player, every gameplay panel, several managers
 * and the registries of placed buildings and devices. Each frame Update runs three steps in order.
 * First it checks whether any panel or overlay is open and sets the cursor, the camera blur and
 * the gamepad virtual mouse to match. Then it routes hotkeys to the toggle methods. Last, it
 * pauses time in single-player while the game menu or settings are shown. Escape closes one thing
 * per press in a fixed priority order, dialogue events hide and restore the combat HUD, logout
 * resets the session, and once per second the list of enemy-targetable buildings is rebuilt.
 */
using System;
using System.Collections.Generic;
using DialogueSystem;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem.UI;

public sealed class Global : MonoBehaviour
{
    #region Singleton

    /// <summary>
    /// The first instance to wake becomes the shared Global.code and subscribes to dialogue events.
    /// Any later instance destroys its own GameObject. Destroy is deferred to the end of the frame,
    /// so the logout subscription below still runs for a duplicate too.
    /// </summary>
    private void Awake()
    {
        if (code == null)
        {
            code = this;
            SubscribeToDialogueManagerEvents();
        }
        else
        {
            Destroy(gameObject);
        }

        // Removing the handler before adding it keeps at most one copy attached to this instance's
        // event.
        LogoutFromSceneWorld -= OnLogoutFromSceneWorld;
        LogoutFromSceneWorld += OnLogoutFromSceneWorld;
    }

    /// <summary>
    /// Points at the first instance that ran Awake. Other scripts reach panels and registries
    /// through it.
    /// </summary>
    public static Global code;

    #endregion

    #region Unity Editor Fields

    [Header("Player")] [SerializeField] private PlayerCharacter player;
    public PlayerCharacter Player => player;

    [SerializeField] private PlayerSaveDataManager playerSaveDataManager;
    public PlayerSaveDataManager PlayerSaveDataManager => playerSaveDataManager;

    [SerializeField] private AutoSaveManager autoSaveManager;
    public AutoSaveManager AutoSaveManager => autoSaveManager;

    public bool hidingUI;
    public Item testingGunMod;

    #region UI

    [SerializeField] [Header("UI")] private Canvas canvas;
    public UIGameMenu uiGameMenu;
    public UIInventory uiInventory;
    public UITrading uiTrading;
    public UICombat uiCombat;
    public UIMain uiMain;
    public UIDeath uiDeath;
    public UIDevConsole uiDevConsole;
    public UIDataBank uiIDataBank;
    public UIBuy uiBuy;
    public UIBlueprints uiBlueprints;
    public UIFaction uiFaction;
    /// <summary>
    /// True while CheckOnGUI found an open panel in the latest frame. CheckOnGUI also compares the
    /// previous frame's value to detect the exact frame a panel opens or the last panel closes.
    /// </summary>
    public bool OnGUI { get; set; }
    public Canvas Canvas => canvas;

    [SerializeField] [Header("Steam UI")] private UIInviteSteamFriend uiInviteSteamFriend;
    public UIInviteSteamFriend UIInviteSteamFriend => uiInviteSteamFriend;

    [SerializeField] [Header("Server Console")]
    private UIServerConsole uiServerConsole;

    public UIServerConsole UIServerConsole => uiServerConsole;

    [SerializeField] [Header("Quest")] private UIMap uiMap;
    public UIMap UIMap => uiMap;
    [SerializeField] private UIQuest uiQuest;
    public UIQuest UIQuest => uiQuest;

    [Header("DialogueSystem UI By Jordan")]
    public UIDialogue uiDialogue;
    public UITreasuresPanel uiTreasurePanel;
    public UIBuilding uiBuilding;
    public UIWorkstation uiWorkstation;
    public UIRadio uiRadio;
    public UIMakeFood uiMakeFood;

    #endregion

    #region Managers

    [Header("Managers")] [SerializeField] private DialogueManager dialogueManager;

    public bool FreeBuild { get; set; }
    public bool UnLockAllResearch { get; set; }
    public DialogueManager DialogueManager => dialogueManager;

    [SerializeField] private EventChannelManager eventChannelManager;
    public EventChannelManager EventChannelManager => eventChannelManager;

    [SerializeField] private QuestItemManager questItemManager;
    public QuestItemManager QuestItemManager => questItemManager;

    #endregion

    [SerializeField] [Header("InGameTextChat")]
    public InGameTextChatSystem inGameTextChatSystem;

    #region Lockpicking

    [Header("LockPicking")] [SerializeField]
    private LPLockpicking[] lockObjects;

    /// <summary>
    /// Gamepad virtual mouse position, saved on the frame the last panel closes and restored on the
    /// frame a panel opens again. This lets the pointer return to where the player left it.
    /// </summary>
    private Vector2 _lastVirtualMousePosition;
    /// <summary>
    /// Recomputed at the start of every CheckOnGUI. The index is only meaningful while the flag is
    /// true, and it is the first active lock panel in array order.
    /// </summary>
    private bool _isLockpicking;
    private int _currentLockpickingPanelIndex;

    public LPLockpicking[] LockObjects => lockObjects;

    #endregion

    #region Bullet Time Effect

    /// <summary>Animation for black out effect when time slow down</summary>
    public Animation blackoutEffect;

    #endregion

    #region Managers

    /***********************                                   **********************/
    /********************                                       *********************/
    /********************************* [  Managers  ] ***********************************/
    /********************                                        ********************/
    /***********************                                  ***********************/

    public Ballistics.BulletHandler bulletHandler;

    [SerializeField] [Header("GlobalData")]
    private GlobalData globalDataPrefab;

    #endregion

    #region Network System

    /// <summary>
    /// Spawns the network GlobalData object at most once. It returns early if one already exists,
    /// or unless this peer is the server in a game session or is running single-player, so clients
    /// never spawn their own copy.
    /// </summary>
    public void TrySpawnGlobalData()
    {
        if (Mainframe.code.M_GlobalData)
            return;
        GlobalNetworkingHelper gn = Mainframe.code.GlobalNetworkingHelper;
        if (!gn.IsServerAndInGameSession && !gn.IsInSinglePlayerGameSession)
            return;
        // Spawned through the session's network runner rather than instantiated locally.
        gn.InstantiatedNetworkRunner.Spawn(globalDataPrefab);
    }

    #endregion

    #region VoiceChat
    [SerializeField] [Header("Voice Chat")]
    private VoiceChatManager voiceChatManager;

    public VoiceChatManager VoiceChatManager => voiceChatManager;

    #endregion
    #endregion
    
    #region Events

    /// <summary>
    /// Raised through InvokeOnLogoutFromSceneWorld. This instance handles it in
    /// OnLogoutFromSceneWorld, subscribed in Awake.
    /// </summary>
    public event Action LogoutFromSceneWorld;

    public void InvokeOnLogoutFromSceneWorld()
    {
        LogoutFromSceneWorld?.Invoke();
    }

    private void OnValidate()
    {
    }

    /// <summary>
    /// Restores time to normal speed first, so a session left paused by the game menu does not stay
    /// frozen. It then closes every panel, resets world and save state, and clears both the server
    /// and client passwords to empty.
    /// </summary>
    private void OnLogoutFromSceneWorld()
    {
        // Reset
        Time.timeScale = 1;
        CloseAllUI();
        // CloseAllUI leaves the combat HUD itself open, hiding only its building info, so the HUD
        // is closed separately here.
        uiCombat.Close();
        Mainframe.code.WorldManager.OnLogoutFromSceneWorld();
        Mainframe.code.SaveManager.ResetCurrentWorld();
        Mainframe.code.NetworkManager.ServerPassword = string.Empty;
        Mainframe.code.NetworkManager.ClientInputPassword = string.Empty;
    }

    /// <summary>
    /// Runs after Awake, so Global.code is already set. It spawns global data if allowed, hooks the
    /// cursor reset for the next menu scene load, and closes all panels and the loading screen. One
    /// second later it reopens the combat HUD and starts the one-second building refresh.
    /// </summary>
    private void Start()
    {
        TrySpawnGlobalData();

        Mainframe.code.MenuSceneLoaded -= ResetCursor;
        Mainframe.code.MenuSceneLoaded += ResetCursor;

        CloseAllUI();
        Mainframe.code.uiLoadingScreen.Close();
        // The first CS call comes after one second and repeats every second after that. Using
        // nameof keeps the string in step with a method rename.
        InvokeRepeating(nameof(CS), 1, 1);
        Invoke(nameof(Initiate), 1);
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself after restoring the normal, visible, confined
    /// cursor, so only the first menu scene load after Start triggers it.
    /// </summary>
    private void ResetCursor()
    {
        /* Reset Cursor */
        Cursor.SetCursor(RM.code.cursorNormal, Vector2.zero, CursorMode.Auto);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.Confined;
        Mainframe.code.MenuSceneLoaded -= ResetCursor;
    }

    /// <summary>
    /// Also runs on destroyed duplicates that never subscribed. Removing a handler that was never
    /// added to a C# event has no effect.
    /// </summary>
    private void OnDestroy()
    {
        UnsubscribeFromDialogueManagerEvents();
    }

    /// <summary>
    /// dialogueManager is a serialized field, so it is filled in before Awake runs; if it is left
    /// unassigned, these lines throw.
    /// </summary>
    private void SubscribeToDialogueManagerEvents()
    {
        dialogueManager.OnConversationStarted += OnConversationStarted;
        dialogueManager.OnConversationEnded += OnConversationEnded;
    }

    private void UnsubscribeFromDialogueManagerEvents()
    {
        dialogueManager.OnConversationStarted -= OnConversationStarted;
        dialogueManager.OnConversationEnded -= OnConversationEnded;
    }

    /// <summary>
    /// The combat HUD is hidden for the length of a conversation and shown again when it ends.
    /// </summary>
    private void OnConversationEnded()
    {
        uiCombat.Open();
    }

    private void OnConversationStarted()
    {
        uiCombat.Close();
    }


    public event Action WorldSaveLoaded;

    public void InvokeOnWorldLoaded()
    {
        WorldSaveLoaded?.Invoke();
    }


    #endregion

    /// <summary>
    /// Closes every gameplay panel. The shutdown flag is passed only to the workstation panel. The
    /// game menu, death screen and dev console are deactivated directly instead of through a Close
    /// method. The combat HUD stays open with only its building info hidden.
    /// </summary>
    public void CloseAllUI(bool shutdown = false)
    {
        uiInviteSteamFriend.Close();
        uiQuest.Close();
        uiInventory.Close(false, true);
        uiBuilding.Close();
        uiTreasurePanel.Close();
        uiMap.Close();
        // The inventory's character render scene is switched off here explicitly.
        uiInventory.characterRendererScene.SetActive(false);
        uiBlueprints.Close();
        uiFaction.Close();
        uiIDataBank.Close();
        uiTrading.Close();
        uiBuy.Close();
        uiMain.Close();
        uiTreasurePanel.Close();
        uiWorkstation.Close(shutdown);
        uiRadio.Close();
        uiMakeFood.Close();
        uiGameMenu.gameObject.SetActive(false);
        uiDeath.gameObject.SetActive(false);
        uiDevConsole.gameObject.SetActive(false);
        if (uiCombat.BuildingInfo.activeSelf)
            uiCombat.BuildingInfo.SetActive(false);
    }

    /// <summary>
    /// Scheduled one second after Start, so the HUD opens after Start's CloseAllUI has run.
    /// </summary>
    private void Initiate()
    {
        uiCombat.Open();
    }

    #region Updates

    /// <summary>
    /// Rebuilds TargetablePlayerBuildings from PlayerBuildings, skipping entries that test false
    /// and pieces marked EnemyCannotTarget. For example, with three pieces where one is gone and
    /// one is marked, the list ends with one piece. Because this runs once per second, the list can
    /// be up to a second out of date.
    /// </summary>
    public void CS()
    {
        TargetablePlayerBuildings.Clear();
        foreach (var piece in PlayerBuildings)
        {
            if (piece && !piece.EnemyCannotTarget)
                TargetablePlayerBuildings.Add(piece);
        }
    }

    /// <summary>
    /// The order matters. CheckOnGUI refreshes OnGUI and the lockpicking index before HandleKeys
    /// and ButtonEscape read them. HandleTimeScale runs last, so a game menu opened by a key pauses
    /// time in the same frame.
    /// </summary>
    public void Update()
    {
        CheckOnGUI();
        HandleKeys();
        HandleTimeScale();
    }

    /// <summary>
    /// Any single open panel, overlay, chat input, notification, lockpicking panel or focused
    /// interaction counts as GUI mode. In that mode the cursor is freed, the interaction indicator
    /// is hidden, build placement is cancelled and the camera blur is on, except during dialogue.
    /// Otherwise it restores gameplay cursor handling and removes the blur.
    /// </summary>
    private void CheckOnGUI()
    {
        _isLockpicking = false;
        for (var index = 0; index < LockObjects.Length; index++)
        {
            var lockObject = LockObjects[index];
            if (lockObject.gameObject.activeSelf)
            {
                _isLockpicking = true;
                _currentLockpickingPanelIndex = index;
                break;
            }
        }

        // Check if any UI is active
        if (uiMain.gameObject.activeSelf ||
            uiTrading.gameObject.activeSelf || uiBuy.gameObject.activeSelf || uiBuilding.gameObject.activeSelf ||
            uiTreasurePanel.gameObject.activeSelf || uiInventory.gameObject.activeSelf ||
            uiBlueprints.gameObject.activeSelf || uiFaction.gameObject.activeSelf ||
            uiIDataBank.gameObject.activeSelf || uiDeath.gameObject.activeSelf ||
            Mainframe.code.uiSettings.gameObject.activeSelf || uiGameMenu.gameObject.activeSelf ||
            uiDevConsole.gameObject.activeSelf || uiDialogue.IsActive || uiMap.gameObject.activeSelf ||
            uiWorkstation.gameObject.activeSelf ||
            uiRadio.gameObject.activeSelf || uiMakeFood.gameObject.activeSelf ||
            _isLockpicking || uiCombat.UIInGameTextChat.IsChatInputActive ||
            Mainframe.code.UICheat.gameObject.activeSelf || Mainframe.code.UIRunnerShutDown.gameObject.activeSelf ||
            uiCombat.NewBlueprintPanel.gameObject.activeSelf || Mainframe.code.HasAnyNotification ||
            UIInviteSteamFriend.gameObject.activeSelf ||
            UIServerConsole.gameObject.activeSelf ||
            uiCombat.IsFocusedInteraction)
        {
            // GUI is being displayed
            if (InputManager.Instance.PlayerInput.currentControlScheme ==
                InputManager.Instance.KeyboardAndMouseScheme)
            {
                // Only keyboard-and-mouse shows the system cursor here. On gamepad the virtual
                // mouse is used instead.
                Cursor.visible = true;
            }

            // OnGUI still holds the previous frame's value, so the position is restored only on
            // the first frame a panel appears.
            if (InputManager.Instance.PlayerInput.currentControlScheme == InputManager.Instance.GamepadScheme &&
                !OnGUI)
            {
                InputManager.Instance.GamepadVirtualMouseController.ChangeVirtualMousePosition(
                    _lastVirtualMousePosition);
            }

            OnGUI = true;

            if (uiCombat.interactionIndicatorRoot.gameObject.activeSelf)
                uiCombat.interactionIndicatorRoot.gameObject.SetActive(false);

            //Reset Cursor To Normal if any UI is active
            Cursor.SetCursor(RM.code.cursorNormal, Vector2.zero, CursorMode.Auto);
            Cursor.lockState = CursorLockMode.None;
            // Opening any panel cancels a building piece that is being placed, so placement does
            // not continue behind the UI.
            if (Player.MyBuildController.EventHandler.SelectedBuildable.Get())
            {
                if (uiCombat.BuildingInfo.activeSelf)
                    uiCombat.BuildingInfo.SetActive(false);
                Player.MyBuildController.SetSelectedPiece(null);
            }

            // Panels blur the camera, but dialogue keeps the scene sharp.
            if (!uiDialogue.IsActive)
            {
                RPGCamera.code.blur.enabled = true;
            }
            else
            {
                RPGCamera.code.blur.enabled = false;
            }

            // Returning here skips the gameplay cursor setup below.
            return;
        }
        
        // OnGUI true with no panel open means the last panel closed this frame. The virtual mouse
        // position is saved now, before the flag is cleared.
        if (OnGUI && InputManager.Instance.PlayerInput.currentControlScheme ==
            InputManager.Instance.GamepadScheme)
        {
            _lastVirtualMousePosition = InputManager.Instance.GamepadVirtualMouseController.VirtualMouse
                .position.ReadValue();
        }

        OnGUI = false;

        if (!uiCombat.interactionIndicatorRoot.gameObject.activeSelf)
            uiCombat.interactionIndicatorRoot.gameObject.SetActive(true);

        // While ShowMouseHold is set, the cursor stays visible and confined even with no UI.
        // Otherwise it is hidden and locked for camera control.
        if (InputManager.Instance.ShowMouseHold)
        {
            Cursor.visible = true;
            Cursor.SetCursor(RM.code.cursorNormal, Vector2.zero, CursorMode.Auto);
            Cursor.lockState = CursorLockMode.Confined;
        }
        else
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        RPGCamera.code.blur.enabled = false;
    }

    #endregion


    #region UI HandlerS

    /// <summary>
    /// No hotkey works while the player is busy or dead, during a focused interaction, or before
    /// global data is valid. The checks below are independent, so several keys pressed in one frame
    /// can each act.
    /// </summary>
    private void HandleKeys()
    {
        if (Player.IsBusy)
            return;
        
        if (player.IsDead)
            return;
        
        if (uiCombat.IsFocusedInteraction)
            return;

        if (!GlobalDataHelper.IsGlobalDataValid())
            return;
        
        if (InputManager.Instance.EscapePressed)
            ButtonEscape();

        if (Input.GetKeyDown(KeyCode.F10))
            ToggleDevConsole();

        if (InputManager.Instance.CheatMenuPress)
            Mainframe.code.UICheat.Open();

        if (Input.GetKeyDown(KeyCode.Home))
            uiGameMenu.FasterTime();

        if (InputManager.Instance.EntryPress)
            ToggleDataBank();

        if (InputManager.Instance.InventoryPress)
            ToggleInventory();

        if (InputManager.Instance.BuildingPress)
            ToggleBuilding();

        if (InputManager.Instance.MapPress)
            ToggleMap();

        if (InputManager.Instance.QuestPress)
            ToggleQuest();

        if (InputManager.Instance.TreasurePress)
            ToggleTreasure();

        // A left click during a conversation advances to the next line.
        if (InputManager.Instance.MouseLeftPressed && dialogueManager.IsInDialogue)
            dialogueManager.Next();
    }

    /// <summary>
    /// The toggle methods below share a guard: they do nothing while the game menu or death screen
    /// is showing, so panels cannot open over the pause menu or death.
    /// </summary>
    public void ToggleBuilding()
    {
        if (uiGameMenu.gameObject.activeSelf)
            return;
        if (uiDeath.gameObject.activeSelf)
            return;

        if (uiBuilding.gameObject.activeSelf)
        {
            uiBuilding.Close();
        }
        else
        {
            uiBuilding.Open();
        }
    }
    public void ToggleTreasure()
    {
        if (uiGameMenu.gameObject.activeSelf)
            return;
        if (uiDeath.gameObject.activeSelf)
            return;

        if (uiTreasurePanel.gameObject.activeSelf)
        {
            uiTreasurePanel.Close();
        }
        else
        {
            uiTreasurePanel.Open();
        }
    }

    public void ToggleMap()
    {
        if (uiGameMenu.gameObject.activeSelf)
            return;
        if (uiDeath.gameObject.activeSelf)
            return;

        if (uiMap.gameObject.activeSelf)
        {
            uiMap.Close();
        }
        else
        {
            uiMap.Open();
        }
    }

    public void ToggleQuest()
    {
        if (uiGameMenu.gameObject.activeSelf)
            return;
        if (uiDeath.gameObject.activeSelf)
            return;

        if (uiQuest.gameObject.activeSelf)
        {
            uiQuest.Close();
        }
        else
        {
            uiQuest.Open();
        }
    }

    /// <summary>
    /// The workstation and radio panels are closed before the inventory toggles, so the inventory
    /// never opens stacked on top of them.
    /// </summary>
    public void ToggleInventory()
    {
        if (uiGameMenu.gameObject.activeSelf)
            return;
        if (uiDeath.gameObject.activeSelf)
            return;

        if (uiWorkstation.gameObject.activeSelf)
            uiWorkstation.Close(false);
        if (uiRadio.gameObject.activeSelf)
            uiRadio.Close();
        if (uiInventory.gameObject.activeSelf)
            uiInventory.Close(true, true);
        else
            uiInventory.Open();
    }

    /// <summary>
    /// Unlike most toggles, this has no guard, so the console can open over the game menu or death
    /// screen.
    /// </summary>
    public void ToggleDevConsole()
    {
        if (uiDevConsole.gameObject.activeSelf)
        {
            uiDevConsole.Close();
        }
        else
        {
            uiDevConsole.Open();
        }
    }

    public void ToggleDataBank()
    {
        if (uiGameMenu.gameObject.activeSelf)
            return;
        if (uiDeath.gameObject.activeSelf)
            return;

        if (uiIDataBank.gameObject.activeSelf)
        {
            uiIDataBank.Close();
        }
        else
        {
            uiIDataBank.Open();
        }
    }

    /// <summary>
    /// Also unguarded, and no key in HandleKeys calls it.
    /// </summary>
    public void ToggleBlueprintsUI()
    {
        if (uiBlueprints.gameObject.activeSelf)
        {
            uiBlueprints.Close();
        }
        else
        {
            uiBlueprints.Open();
        }
    }

    /// <summary>
    /// Closes exactly one thing per press: the first open item in this chain, starting with a
    /// pending build selection. For example, with the inventory and map both open, the first press
    /// closes the inventory, the second closes the map, and the third opens the game menu. If
    /// nothing is open, the game menu opens, so Escape toggles it.
    /// </summary>
    public void ButtonEscape()
    {
        if (Player.MyBuildController.EventHandler.SelectedBuildable.Get() != null)
        {
            if (uiCombat.BuildingInfo.activeSelf)
                uiCombat.BuildingInfo.SetActive(false);
            Player.MyBuildController.SetSelectedPiece(null);
        }
        else if (Mainframe.code.uiSettings.gameObject.activeSelf)
        {
            Mainframe.code.uiSettings.Close();
        }
        else if (Mainframe.code.UICheat.gameObject.activeSelf)
        {
            Mainframe.code.UICheat.Close();
        }
        else if (uiInventory.gameObject.activeSelf)
        {
            uiInventory.Close(true, true);
        }
        else if (uiIDataBank.gameObject.activeSelf)
        {
            uiIDataBank.Close();
        }
        else if (uiBlueprints.gameObject.activeSelf)
        {
            uiBlueprints.Close();
        }
        else if (uiFaction.gameObject.activeSelf)
        {
            uiFaction.Close();
        }
        else if (uiTrading.gameObject.activeSelf)
        {
            uiTrading.Close();
        }
        else if (uiBuy.gameObject.activeSelf)
        {
            uiBuy.Close();
        }
        else if (uiMap.gameObject.activeSelf)
        {
            uiMap.Close();
        }
        else if (uiQuest.gameObject.activeSelf)
        {
            uiQuest.Close();
        }
        else if (uiTreasurePanel.gameObject.activeSelf)
        {
            uiTreasurePanel.Close();
        }
        else if (uiBuilding.gameObject.activeSelf)
        {
            uiBuilding.Close();
        }
        else if (uiWorkstation.gameObject.activeSelf)
        {
            uiWorkstation.Close(false);
        }
        else if (uiRadio.gameObject.activeSelf)
        {
            uiRadio.Close();
        }
        else if (uiMakeFood.gameObject.activeSelf)
        {
            uiMakeFood.Close();
        }
        else if (uiDialogue.IsActive)
        {
            dialogueManager.QuitDialogue();
        }
        else if (uiDevConsole.gameObject.activeSelf)
        {
            uiDevConsole.Close();
        }
        else if (_isLockpicking)
        {
            // Uses the index CheckOnGUI recorded earlier in this same Update, which points at the
            // active lock panel.
            lockObjects[_currentLockpickingPanelIndex].Deactivate();
        }
        else if (uiGameMenu.gameObject.activeSelf)
        {
            uiGameMenu.Close();
        }
        else
        {
            uiGameMenu.Open();
        }
    }

    /// <summary>
    /// Only single-player pauses, and only for the game menu or settings. In every other case time
    /// is forced back to 1 on each Update, so any other scale set elsewhere lasts at most until the
    /// next frame.
    /// </summary>
    private void HandleTimeScale()
    {
        if (Mainframe.code.GlobalNetworkingHelper.IsInSinglePlayerGameSession)
            if (uiGameMenu.gameObject.activeSelf || Mainframe.code.uiSettings.gameObject.activeSelf)
            {
                Time.timeScale = 0;
                return;
            }

        Time.timeScale = 1;
    }

    #endregion
    #region Building System

    /// <summary>
    /// Linear search that returns the first piece with a matching PieceID, or null if none matches.
    /// If IDs repeat, the earliest entry in the list wins.
    /// </summary>
    public BuildingPiece GetBuildingPieceByID(int pieceID)
    {
        for (int i = 0; i < PlayerBuildings.Count; i++)
        {
            if (PlayerBuildings[i].PieceID == pieceID)
                return PlayerBuildings[i];
        }

        return null;
    }

    public List<BuildingHolder> BuildingHolders = new List<BuildingHolder>();
    /// <summary>
    /// Source list for both the per-second targetable refresh and the ID lookup.
    /// </summary>
    public List<BuildingPiece> PlayerBuildings = new List<BuildingPiece>();

    /// <summary>
    /// Cleared and refilled by CS every second, so anything added directly is lost at the next
    /// refresh.
    /// </summary>
    public List<BuildingPiece> TargetablePlayerBuildings = new List<BuildingPiece>();

    public List<Buoy> AllBuoy = new List<Buoy>();
    public List<Boat> AllBoat = new List<Boat>();
    public List<Planter> AllPlanter = new List<Planter>();
    public List<Furnace> AllFurnaceData = new List<Furnace>();
    public List<Campfire> AllCampfireData = new List<Campfire>();
    public List<Gridiron> AllGridironData = new List<Gridiron>();
    public List<FishTrap> AllFishTrapData = new List<FishTrap>();
    public List<ChestStorage> AllChestStorageData = new List<ChestStorage>();
    public List<BioFuelLab> AllBioFuelLabData = new List<BioFuelLab>();
    public List<SimpleCampfire> AllSimpleCampfireData = new List<SimpleCampfire>();
    public List<WaterDistriller> AllWaterDistrillerData = new List<WaterDistriller>();
    public List<MaterialStorage> AllMaterialStorageData = new List<MaterialStorage>();
    public List<ElectricGenerator> AllElectricGeneratorData = new List<ElectricGenerator>();
    public List<Workstation> AllWorkstationData = new List<Workstation>();
    public List<SteelFurnace> AllSteelFurnaceData = new List<SteelFurnace>();
    public List<Sawmill> AllSawmillData = new List<Sawmill>();
    public List<AirFillingStation> AllAirFillingStationDatas = new List<AirFillingStation>();
    public List<BatteryCharger> AllBatteryChargerDatas = new List<BatteryCharger>();
    public List<Door> AllDoorDatas = new List<Door>();
    public List<ElectricLamp> AllElectricLamps = new List<ElectricLamp>();
    public List<HelicopterController> AllHelicopterControllerDatas = new List<HelicopterController>();
    public List<HeavyWeaponController> ALlHeavyWeaponControllerDatas = new List<HeavyWeaponController>();
    public List<Siren> SirenDatas = new List<Siren>();
    public List<DecomposeTable> DecomposeTableDatas = new List<DecomposeTable>();
    public List<Bed> DedData = new List<Bed>();


    #endregion
}
