/*
 * Keeps one menu-and-session controller alive across scene loads. Awake claims the static code
 * slot or destroys any later copy, sets which panels start visible and subscribes to scene events.
 * Start loads settings, reads a Steam invite from the command line, and starts a single-player
 * Fusion runner when a WorldScene already exists. LoadScene opens the loading screen and loads the
 * stored scene name one second later. OnSceneLoaded then raises WorldSceneLoaded or
 * MenuSceneLoaded, and Reconnect, OnReconnectedToWorldScene and BackFromWorldToMenu remove
 * themselves from these events when they run. Notifications stay in a list until they are
 * confirmed.
 */
#define ENABLE_LOGS
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DialogueSystem;
using Fusion;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;

public sealed class Mainframe : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; any later Mainframe destroys itself instead of replacing
    /// it.
    /// </summary>
    public static Mainframe code;
    [Header("SceneNameConfig")] public string MenuScene = "Menu";
    public string worldSceneName;
    public UISteamFriendInvitationDisplay UISteamFriendInvitationDisplay => uiSteamFriendInvitationDisplay;
    public UIMenu UIMenu => uiMenu;
    public UISaveManager UISaveManager => uiSaveManager;
    public UISaveFileSelection UISaveFileSelection => uiSaveFileSelection;
    public UIWorldCreation UIWorldCreation => uiWorldCreation;
    public UIWorldModification UIWorldModification => uiWorldModification;
    public UIJoinServer UIJoinServer => uiJoinServer;
    public UIRunnerShutDown UIRunnerShutDown => uiRunnerShutDown;
    public bool UIRunnerShutDownIsOpen { get; set; } = false;
    public bool UILoadingScreenIsOpen { get; set; } = false;
    public UICheat UICheat => uiCheat;
    public Canvas Canvas => canvas;

    /// <summary>
    /// Returns true as soon as one of the eight panels checked below is active; panels not listed
    /// here do not count.
    /// </summary>
    public bool IsOnGUI
    {
        get
        {
            if (uiMenu.gameObject.activeSelf) return true;
            if (uiSettings.gameObject.activeSelf) return true;
            if (uiWorldSelection.gameObject.activeSelf) return true;
            if (uiCharacterSelection.gameObject.activeSelf) return true;
            if (uiCharacterCreation.gameObject.activeSelf) return true;
            if (uiWorldCreation.gameObject.activeSelf) return true;
            if (uIMessage.gameObject.activeSelf) return true;
            if (uiJoinServer.gameObject.activeSelf) return true;
            return false;
        }
    }

    [Header("Steam UI")] [SerializeField] private UISteamFriendInvitationDisplay uiSteamFriendInvitationDisplay;
    [Header("UI")] [SerializeField] private UIMenu uiMenu;

    public UISettings uiSettings;
    [SerializeField] private UISaveManager uiSaveManager;
    public SaveGlobalData M_SaveGlobalData;

    [Header("Character")] public UICharacterSelection uiCharacterSelection;
    public UICharacterCreation uiCharacterCreation;

    [Header("World")] public UIWorldSelection uiWorldSelection;
    [SerializeField] private UISaveFileSelection uiSaveFileSelection;
    [SerializeField] private UIWorldCreation uiWorldCreation;
    [SerializeField] private UIWorldModification uiWorldModification;


    [SerializeField] private UIJoinServer uiJoinServer;
    [SerializeField] private UIRunnerShutDown uiRunnerShutDown;

    public UILoadingScreen uiLoadingScreen;
    public UIMessage uIMessage;


    [SerializeField] private UICheat uiCheat;

    [SerializeField] private Canvas canvas;

    public event Action WorldSceneLoaded;
    public event Action MenuSceneLoaded;
    public GlobalData M_GlobalData;
    public bool IsWorldSceneLoadDone { get; set; }
    public bool HasSpawnedPlayerDummy { get; set; }

    /// <summary>
    /// Carries the scene name from LoadScene to the delayed LoadingScene call, since Invoke passes
    /// no arguments.
    /// </summary>
    private string loadingScenename;

    public bool isBattleRoyale;

    [SerializeField] [Header("Managers")] private SaveManager saveManager;
    [SerializeField] [Header("SingletonScriptableObjects")] private Condition.ConditionEvaluator conditionEvaluator;
    [SerializeField] private QuestSystem.QuestManager questManager;
    [SerializeField] private SettingManager settingManager;
    [SerializeField] private DialogueManager dialogueManager;
    [SerializeField] private WorldManager worldManager;
    [SerializeField] private RadioSystem radioSystem;
    [SerializeField] private NetworkRunnerCallbackManager networkRunnerCallbackManager;
    [SerializeField] private NetworkManager networkManager;
    [SerializeField] private GlobalNetworkingHelper globalNetworkingHelper;

    public SaveManager SaveManager => saveManager;
    public Condition.ConditionEvaluator ConditionEvaluator => conditionEvaluator;
    public QuestSystem.QuestManager QuestManager => questManager;
    public SettingManager SettingManager => settingManager;
    public DialogueManager DialogueManager => dialogueManager;
    public WorldManager WorldManager => worldManager;
    public RadioSystem RadioSystem => radioSystem;
    public NetworkRunnerCallbackManager NetworkRunnerCallbackManager => networkRunnerCallbackManager;
    public NetworkManager NetworkManager => networkManager;
    public GlobalNetworkingHelper GlobalNetworkingHelper => globalNetworkingHelper;
    /// <summary>
    /// Chooses the branch in Reconnect: true recreates the previous session as host, false rejoins
    /// it as a client.
    /// </summary>
    public bool IsServerLastTimeInGameSession { get; set; }

    [SerializeField] private LocalizedString localizedStringSteamInviteVersionMismatchErrorTitle;
    [SerializeField] private LocalizedString localizedStringSteamInviteVersionMismatchErrorMessage;


    private void OnValidate()
    {
    }

    public void Awake()
    {
        // Uses Unity's overloaded bool test, so a destroyed earlier instance also counts as
        // absent.
        if (!code)
        {
            code = this;
            DontDestroyOnLoad(gameObject);
            uiMenu.gameObject.SetActive(true);
            uiSettings.gameObject.SetActive(false);
            uiWorldSelection.gameObject.SetActive(false);
            uiLoadingScreen.gameObject.SetActive(false);
            uiCharacterSelection.gameObject.SetActive(false);
            uiCharacterCreation.gameObject.SetActive(false);
            uiWorldCreation.gameObject.SetActive(false);
            uIMessage.gameObject.SetActive(false);

            // Falls back to the scene name World when the inspector field was left empty.
            if (worldSceneName == "") worldSceneName = "World";
        }
        else
        {
            // The duplicate returns before subscribing to scene events, so only the surviving
            // instance handles them.
            DestroyImmediate(gameObject);
            return;
        }

        HasSpawnedPlayerDummy = false;
        IsWorldSceneLoadDone = false;

        // Subscribed once by the surviving instance, which persists across loads, so these
        // handlers stay active for the whole run.
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void Start()
    {
        // Settings load first, before invite handling and the single-player start.
        settingManager.LoadSettings();

        ProcessCommandLineArgs();

        // A WorldScene instance present at startup sends execution down the single-player test
        // path instead of the menu flow.
        if (WorldScene.code) StartSinglePlayer();
    }

    /// <summary>
    /// Open notifications; an entry leaves the list only when its OnConfirm fires.
    /// </summary>
    private readonly List<UINotification> _notifications = new();
    /// <summary>
    /// AsReadOnly wraps the live list, so callers see later additions and removals but cannot edit
    /// it.
    /// </summary>
    public IReadOnlyList<UINotification> Notifications => _notifications.AsReadOnly();
    public bool HasAnyNotification => _notifications.Count > 0;


    public Matchmaking Matchmaking { get; set; }

    [Header("Reconnect")] [SerializeField] private UIReconnect uiReconnect;
    public UIReconnect UIReconnect => uiReconnect;

    /// <summary>
    /// Data from the last session, read by Reconnect to rebuild or rejoin it.
    /// </summary>
    public (string name, string skin) PrevCharacterInfo { get; set; }
    public SessionRequest PrevSessionRequest { get; set; }
    public SessionInfo PrevSessionInfo { get; set; }

    public void Reconnect()
    {
        // Removes itself from MenuSceneLoaded so it runs once per subscription, and removes the
        // world handler before adding it so repeated calls leave exactly one subscribed.
        MenuSceneLoaded -= Reconnect;
        WorldSceneLoaded -= OnReconnectedToWorldScene;
        WorldSceneLoaded += OnReconnectedToWorldScene;
        if (IsServerLastTimeInGameSession)
        {
            // Last time I was a listen server
            SaveManager.SelectPrevWorld();
            // Runs after SelectPrevWorld so the session is created with the previous world
            // selected.
            Matchmaking.CreateSession(PrevSessionRequest);
        }
        else
        {
            // Last time I was a client
            Matchmaking.JoinSession(PrevSessionInfo);
        }
    }

    public void OnReconnectedToWorldScene()
    {
        // One-shot: unsubscribes before closing the reconnect panel so later world loads do not
        // call it.
        WorldSceneLoaded -= OnReconnectedToWorldScene;
        UIReconnect.Close();
    }

    void ProcessCommandLineArgs()
    {
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        BrideBexLogger.Log(this, $"CommandLineArgs: {string.Join(" ", commandLineArgs)}");
        // Both helper calls must succeed; the four values are then read in order from index,
        // index+1, index+2 and index+3.
        if (CommandLineArgsHelper.HasCommandLineArgument("-steamInviteUserToGame") &&
            CommandLineArgsHelper.TryGetCommandLineArgumentIndex("-steamInviteUserToGame", out int index))
        {
            string inviteeSteamID = commandLineArgs[index];
            string inviterSteamName = commandLineArgs[index + 1];
            string worldName = commandLineArgs[index + 2];
            string gameVersion = commandLineArgs[index + 3];
            // On a version mismatch a notification is shown and no invitation entry is added; an
            // empty localized string yields a blank title or message without a lookup.
            if (gameVersion != Application.version)
            {
                string title= localizedStringSteamInviteVersionMismatchErrorTitle.IsEmpty ? string.Empty : localizedStringSteamInviteVersionMismatchErrorTitle.GetLocalizedString();
                string message = localizedStringSteamInviteVersionMismatchErrorMessage.IsEmpty ? string.Empty : localizedStringSteamInviteVersionMismatchErrorMessage.GetLocalizedString();
                ShowNotification(title, message, true);
                return;
            }

            UISteamFriendInvitationDisplay.AddNewInvitationEntry(inviteeSteamID, inviterSteamName, worldName, gameVersion);
        }
    }

    public void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
    {
        BrideBexLogger.Log(this, "Scene Loaded: <color=red>" + scene.name + "</color>");
        // Matching is by exact scene name; the menu check uses the literal Menu, not the MenuScene
        // field.
        if(scene.name == worldSceneName)
            WorldSceneLoaded?.Invoke();

        if (scene.name == "Menu")
            MenuSceneLoaded?.Invoke();

    }

    void OnActiveSceneChanged(Scene fromScene, Scene toScene)
    {
        BrideBexLogger.Log(this, $"Scene Changed: <color=red>{fromScene.name}</color> -> <color=red>{toScene.name}</color>Active Scene:{SceneManager.GetActiveScene().name}");
    }


    /// <summary>
    /// Opens the loading screen now and starts the load one second later via Invoke;
    /// IsWorldSceneLoadDone is cleared here and set true in StartSinglePlayer.
    /// </summary>
    public void LoadScene(string sceneName)
    {
        loadingScenename = sceneName;
        uiLoadingScreen.Open();
        Invoke(nameof(LoadingScene), 1);
        IsWorldSceneLoadDone = false;
    }

    private void LoadingScene()
    {
        // The async operation is not awaited here; completion is reported through OnSceneLoaded.
        SceneManager.LoadSceneAsync(loadingScenename);
    }

    /// <summary>
    /// Prepares save and world managers for testing, forces Fusion into single-peer mode and starts
    /// a runner on the active scene's build index; the runner is registered with
    /// GlobalNetworkingHelper before StartGame is awaited.
    /// </summary>
    private async void StartSinglePlayer()
    {
        Debug.Log("StartSinglePlayer");
        GlobalNetworkingHelper.IsSinglePlayerTesting = true;
        SaveManager.SetupForSinglePlayerTesting();
        WorldManager.SetupForSinglePlayerTesting();
        NetworkProjectConfig.Global.PeerMode = NetworkProjectConfig.PeerModes.Single;
        NetworkRunner runner = Instantiate(GlobalNetworkingHelper.RunnerPrefab);
        GlobalNetworkingHelper.InstantiatedNetworkRunner = runner;
        GlobalNetworkingHelper.NetworkRunners.Add(runner);
        await runner.StartGame(new StartGameArgs()
        {
            GameMode = GameMode.Single,
            Scene = SceneManager.GetActiveScene().buildIndex
        });
        // Runs only after StartGame completes: global data is spawned, the menu is closed and the
        // load flag is set.
        Global.code.TrySpawnGlobalData();
        uiMenu.Close();
        IsWorldSceneLoadDone = true;
    }

    /// <summary>
    /// Objects with an ES3 reference id are destroyed through a global event on M_GlobalData; Get
    /// returns -1 for unreferenced objects, and those are handled only when they carry a
    /// BuildingPiece.
    /// </summary>
    public void CreateGlobalEventDestroyWorldObject(Transform _object)
    {
        // Does nothing while global data is not valid.
        if (!GlobalDataHelper.IsGlobalDataValid())
        {
            return;
        }

        long reference = ES3Internal.ES3ReferenceMgrBase.Current.Get(_object);
        if (reference != -1)
        {
            M_GlobalData.CreateGlobalEventDestroyWorldObject(reference);
        }
        else
        {
            if (_object.TryGetComponent(out BuildingPiece buildingPiece))
            {
                buildingPiece.DestroyByPickingUp();
            }
        }
    }


    /// <summary>
    /// Removes itself from MenuSceneLoaded so it acts once per subscription, reopens the menu and
    /// clears the current world and character in SaveManager.
    /// </summary>
    public void BackFromWorldToMenu()
    {
        UIMenu.Open();
        MenuSceneLoaded -= BackFromWorldToMenu;
        SaveManager.ResetCurrentWorld();
        SaveManager.ResetCharacter();
    }

    // Notification
    public UINotification ShowNotification(string title, string content, bool useAutoSizePrefab = false)
    {
        BrideBexLogger.Log(this,"ShowNotification: "+title+" "+content);
        // Parented under the main canvas; useAutoSizePrefab chooses the auto-size prefab.
        UINotification notification = Instantiate(useAutoSizePrefab?pfNotificationAutoSize : pfNotification, Canvas.transform);
        notification.Init(title, content);
        // The lambda captures this notification, so confirming it removes exactly this entry.
        notification.OnConfirm += () => _notifications.Remove(notification);
        _notifications.Add(notification);

        return notification;
    }

    [SerializeField] private UINotification pfNotification;
    [SerializeField] private UINotification pfNotificationAutoSize;
}
