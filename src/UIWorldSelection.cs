/*
 * Runs the world selection screen. It lists each world folder that holds a save file as an entry,
 * tracks the chosen entry, and keeps the session options (region, visibility, password, player
 * capacity) in sync with a per-world start game config. Choosing an entry makes the save manager
 * select that world, loads its world settings or defaults, and applies its saved start config or
 * the default one. Starting a game saves the current options as that world's config, shows the
 * loading screen and sends a session request to matchmaking. In single-player mode the server
 * options are hidden, and configs are neither loaded nor applied.
 */
using Cysharp.Threading.Tasks;
using Fusion;
using Fusion.Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public sealed class UIWorldSelection : MonoBehaviour
{
    [SerializeField]
    private VerticalLayoutGroup contentAreaVerticalLayoutGroup;

    [Header("CreateGame")][SerializeField]
    private Button btnNewWorld;

    [SerializeField]
    private Button btnModifyWorld;

    [SerializeField]
    private Button btnDeleteWorld;

    [SerializeField]
    private Transform nameIconGroup;

    [SerializeField]
    private UIWorldSelectionEntry pfUIWorldSelectionEntry;

    [SerializeField][Header("Bottom Buttons")]
    private Button btnBack;

    [SerializeField]
    private Button btnStartGame;

    [SerializeField]
    private LocalizedString deleteWorldConfirmationTitle;

    [SerializeField]
    private LocalizedString deleteWorldConfirmationMessage;

    [SerializeField][Header("Server Config")]
    private GameObject serverConfigRoot;

    [Header("Region Selection")][SerializeField]
    private TMP_Dropdown dropdownServerRegion;

    [Header("Server")][SerializeField]
    private Toggle toggleSessionVisibility;

    [SerializeField][Header("Server Password")]
    private GameObject serverPasswordRoot;

    [SerializeField]
    private TMP_InputField serverPasswordInputField;

    /// <summary>
    /// Copied onto the password field's character limit in Awake.
    /// </summary>
    [SerializeField]
    private int serverPasswordCharacterLimit = 8;

    /// <summary>
    /// Given to the slider in Awake after min and max are set, so a value outside that range is
    /// clamped; for example 0 with the default range becomes 2.
    /// </summary>
    [Header("Player Capacity")][SerializeField]
    private int defaultPlayerCapacity;

    [SerializeField]
    private Slider sliderMaxPlayerCapacity;

    [SerializeField]
    private int minPlayerCapacity = 2;

    [SerializeField]
    private int maxPlayerCapacity = 15;

    /// <summary>
    /// Holds the entries in creation order. Each entry's Index equals its position here, which
    /// LastSelectedWorldIndex relies on.
    /// </summary>
    private readonly List<UIWorldSelectionEntry> _uiWorldSelectionEntries = new();

    private UIWorldSelectionEntry _currentWorldEntry;

    /// <summary>
    /// Last loaded or default start config, reapplied in Open and Refresh. Only
    /// TryLoadLastTimeStartGameConfig replaces it, and only outside single-player mode.
    /// </summary>
    private StartGameConfig _currentStartGameConfig = StartGameConfig.Default();

    private Matchmaking Matchmaking => Mainframe.code.Matchmaking;

    private void LayoutRebuild()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(serverConfigRoot.transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentAreaVerticalLayoutGroup.transform as RectTransform);
    }

    /// <summary>
    /// Clears the network password and the selection, then rebuilds. The rebuild selects an entry
    /// again, which loads that world's config. The cached config is applied once more after
    /// activation, before layout is forced.
    /// </summary>
    public void Open()
    {
        Mainframe.code.NetworkManager.ServerPassword = string.Empty;
        CurrentWorldEntry = null;
        Refresh();
        gameObject.SetActive(true);
        ApplyStartGameConfig(_currentStartGameConfig);
        LayoutRebuild();
    }

    /// <summary>
    /// Only shows or hides the server options. The option values stay as they are while
    /// single-player is on, because loading and applying configs return early.
    /// </summary>
    public void ToggleSinglePlayer(bool isSinglePlayer)
    {
        IsSinglePlayer = isSinglePlayer;
        serverConfigRoot.SetActive(!isSinglePlayer);
        LayoutRebuild();
    }

    /// <summary>
    /// Shows the screen as it was, without rebuilding the list or touching the selection.
    /// </summary>
    public void OpenWithoutRefresh()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Order: region dropdown first, then the list (whose selection may load a new config), then
    /// the buttons, then the cached config.
    /// </summary>
    private void Refresh()
    {
        RefreshServerRegionDropdown();
        RefreshWorldList();
        RefreshButtons();
        ApplyStartGameConfig(_currentStartGameConfig);
        LayoutRebuild();
    }

    private void Awake()
    {
        //init UI
        serverPasswordInputField.characterLimit = serverPasswordCharacterLimit;
        //add event listeners
        btnNewWorld.onClick.AddListener(ButtonNewWorld);
        btnModifyWorld.onClick.AddListener(ButtonModifyWorld);
        btnDeleteWorld.onClick.AddListener(ButtonDeleteWorld);
        btnBack.onClick.AddListener(ButtonBack);
        btnStartGame.onClick.AddListener(ButtonCreateGame);
        //config
        serverPasswordInputField.characterLimit = serverPasswordCharacterLimit;
        //action
        toggleSessionVisibility.onValueChanged.AddListener(OnSessionVisibilityToggleValueChanged);
        // Runs the handler once so the password row and matchmaking visibility match the toggle's
        // starting state.
        OnSessionVisibilityToggleValueChanged(toggleSessionVisibility.isOn); //init
        // Max is set before min and value, so the value is clamped to the final range.
        sliderMaxPlayerCapacity.maxValue = maxPlayerCapacity;
        sliderMaxPlayerCapacity.minValue = minPlayerCapacity;
        sliderMaxPlayerCapacity.value = defaultPlayerCapacity;
        // Removing before adding means the handler is never registered twice.
        LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
        LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
    }

    private void Start()
    {
        InitServerRegionDropdown();
    }

    private void ButtonModifyWorld()
    {
        Mainframe.code.UIWorldModification.Open();
        Close();
    }

    private void ButtonNewWorld()
    {
        Mainframe.code.UIWorldCreation.Open();
        Close();
    }

    private void ButtonDeleteWorld()
    {
        // An empty LocalizedString yields an empty title or message instead of a lookup.
        string title = deleteWorldConfirmationTitle.IsEmpty ? string.Empty : deleteWorldConfirmationTitle.GetLocalizedString();
        string message = deleteWorldConfirmationMessage.IsEmpty ? string.Empty : deleteWorldConfirmationMessage.GetLocalizedString();
        // The dialog is spawned under this screen, with DeleteWorld passed as its callback.
        UIConfirmation confirmation = Instantiate(RM.code.PrefabUIConfirmation, transform);
        confirmation.Init(title, DeleteWorld, message);
    }

    private void DeleteWorld()
    {
        // After deleting, the selection is cleared and the list rebuilt. The stored index may now
        // point past the end, in which case SelectWorldEntry falls back to index 0.
        Mainframe.code.SaveManager.DeleteCurrentWorld();
        CurrentWorldEntry = null;
        Refresh();
    }

    private void OnSelectedLocaleChanged(Locale locale)
    {
        // Only reselects the FixedRegion index. The option labels built in
        // InitServerRegionDropdown are not rebuilt here.
        RefreshServerRegionDropdown();
    }

    private void Update()
    {
        // Recomputed every frame, so it overrides what RefreshButtons set for the start button.
        UpdateCreateGameButton();
    }

    /// <summary>
    /// Index of the last chosen entry, set by the CurrentWorldEntry setter; null until something is
    /// selected.
    /// </summary>
    private int? LastSelectedWorldIndex { get; set; }

    private void RefreshWorldList()
    {
        // Rebuilds from scratch: old entry objects are destroyed and the list emptied before the
        // folders are read.
        nameIconGroup.DestroyAllChildren();
        _uiWorldSelectionEntries.Clear();
        SaveManager saveManager = Mainframe.code.SaveManager;
        // get game saves folder
        string worldSaveFolderName = saveManager.worldSaveFolderName;
        string worldSaveFileFullName = saveManager.GetWorldSaveFileFullName(false);
        // With no save folder or no subfolders, the list stays empty and nothing is selected.
        if (!saveManager.DirectoryExists($"{worldSaveFolderName}/"))
        {
            this.LogError($"Directory {worldSaveFolderName} not exists");
            return;
        }
        // get all folders
        string[] paths = saveManager.GetDirectories($"{worldSaveFolderName}/");
        if (paths.Length == 0)
        {
            this.LogWarning($"No world found in {worldSaveFolderName}");
            return;
        }

        // Picks one entry in this priority: the world just created, then the world last opened for
        // modification, then the last selected index, then the first entry. Each stored identifier
        // is cleared once it leads to a selection, so it affects one rebuild only.
        void SelectWorldEntry()
        {
            if (_uiWorldSelectionEntries.Count <= 0)
            {
                return;
            }

            //select last world
            string lastCreatedWorldIdentifier = Mainframe.code.UIWorldCreation.LastCreatedWorldIdentifier;
            string lastModifiedWorldIdentifier = Mainframe.code.UIWorldModification.LastModifiedWorldIdentifier;
            if (!string.IsNullOrEmpty(lastCreatedWorldIdentifier) || !string.IsNullOrEmpty(lastModifiedWorldIdentifier))
            {
                UIWorldSelectionEntry entry = _uiWorldSelectionEntries.FirstOrDefault(v => v.WorldIdentifier == lastCreatedWorldIdentifier);
                if (entry)
                {
                    entry.Select();
                    Mainframe.code.UIWorldCreation.LastCreatedWorldIdentifier = null;
                    return;
                }
                UIWorldSelectionEntry newEntry = _uiWorldSelectionEntries.FirstOrDefault(w => w.WorldIdentifier == lastModifiedWorldIdentifier);
                if (newEntry)
                {
                    newEntry.Select();
                    Mainframe.code.UIWorldModification.LastModifiedWorldIdentifier = null;
                    return;
                }
            }
            //select last time world
            if (LastSelectedWorldIndex is not null)
            {
                // Example: with a last index of 4 and three entries after a deletion, the index
                // resets to 0 and the first entry is selected.
                if (LastSelectedWorldIndex.Value >= _uiWorldSelectionEntries.Count)
                {
                    LastSelectedWorldIndex = 0;
                }
                _uiWorldSelectionEntries[LastSelectedWorldIndex.Value].Select();
                return;
            }
            _uiWorldSelectionEntries[0].Select(); //select first world
        }

        // count grows only for entries actually added, so skipped folders leave no gaps. For
        // folders A (no save file), B and C, B gets index 0 and C gets index 1.
        int count = 0;
        foreach (string path in paths)
        {
            //是否存在存档文件
            if (!saveManager.FileExists($"{worldSaveFolderName}/{path}/{worldSaveFileFullName}"))
            {
                continue;
            }
            // Folder names the save manager cannot split into name and identifier are logged and
            // skipped.
            if (!Mainframe.code.SaveManager.TryGetWorldNameAndWorldIdentifierFromFolderName(path, out string worldName, out string worldIdentifier))
            {
                this.LogError($"Failed to get world name and identifier from folder name {path}");
                continue;
            }
            //world save file date
            UIWorldSelectionEntry entry = Instantiate(pfUIWorldSelectionEntry, nameIconGroup);
            entry.name = path;
            (DateTime writeFileTime, DateTime? autoSaveFileTime) = saveManager.GetWorldSaveFileDate(worldIdentifier, worldName);
            entry.Init(count, worldName, worldIdentifier, writeFileTime, autoSaveFileTime);
            _uiWorldSelectionEntries.Add(entry);
            count++;
        }

        // Selecting sets CurrentWorldEntry, which selects the world in the save manager and loads
        // its config.
        SelectWorldEntry();
    }

    private void RefreshButtons()
    {
        // These buttons follow the save manager's current world, not the entry list.
        bool isWorldSelected = Mainframe.code.SaveManager.IsCurrentWorldValid;
        btnStartGame.interactable = isWorldSelected;
        btnModifyWorld.interactable = isWorldSelected;
        btnDeleteWorld.interactable = isWorldSelected;
    }

    private void ButtonBack()
    {
        // Clears the current world before going back to character selection.
        Mainframe.code.SaveManager.ResetCurrentWorld();
        Mainframe.code.uiCharacterSelection.Open();
        Close();
    }

    private void ButtonCreateGame()
    {
        // Unity's bool conversion treats a destroyed entry as absent too.
        if (!CurrentWorldEntry)
        {
            return;
        }
        CloseAndStartGame();
    }

    private bool IsSinglePlayer { get; set; }

    /// <summary>
    /// The options are saved as this world's config before the screen closes. The request is built
    /// from the save manager's current world and the trimmed password.
    /// </summary>
    public async void CloseAndStartGame()
    {
        SaveStartGameConfig();

        Close();
        Mainframe.code.uiLoadingScreen.Open();
        Mainframe.code.NetworkManager.ServerPassword = ServerPassword;
        // Single-player uses GameMode.Single with capacity 1; otherwise Host with the slider value
        // cast to int. The session name appends the current tick count to the world identifier, so
        // two sessions of the same world get different names.
        SessionRequest request = new()
        {
            DisplayName = Mainframe.code.SaveManager.CurrentWorldName,
            SessionName = $"{Mainframe.code.SaveManager.CurrentWorldIdentifier}~{DateTime.Now.Ticks}", //存档唯一标识 + 服务器实例时间
            GameMode = IsSinglePlayer ? GameMode.Single : GameMode.Host,
            HasPassword = !string.IsNullOrEmpty(ServerPassword),
            ServerHostPlayerIdentifier = Mainframe.code.SaveManager.CurrentCharacterIdentifier,
            MaxPlayerCapacity = IsSinglePlayer ? 1 : (int)sliderMaxPlayerCapacity.value
        };
        this.Log($"SessionRequest: {request}");
        // Lets one frame pass after the loading screen opens, before the previous-world fields are
        // set and the session is created.
        await UniTask.Yield(); //Additional debug message loading time
        SaveManager saveManager = Mainframe.code.SaveManager;
        // The world and the request are stored as previous values before matchmaking is asked to
        // create the session.
        saveManager.PrevWorldName = saveManager.CurrentWorldName;
        saveManager.PrevWorldIdentifier = saveManager.CurrentWorldIdentifier;
        Mainframe.code.PrevSessionRequest = request;
        Matchmaking.CreateSession(request);
        // 方便回到在线游戏存档
        saveManager.IsServerLastTimeInGameSession = true;
        Mainframe.code.IsServerLastTimeInGameSession = true;
    }


    private void OnServerRegionDropdownChanged(int regionIndex)
    {
        // The dropdown index is passed as is, so the option order must match
        // PhotonFusionRegionCodeListStatic.
        Mainframe.code.GlobalNetworkingHelper.SetCurrentRegionCode(regionIndex);
    }

    private void InitServerRegionDropdown()
    {
        // Options are built in PhotonFusionRegionCodeListStatic order and labeled by localized
        // region name. The initial index is the last code equal to the Photon FixedRegion, or 0
        // when none matches.
        dropdownServerRegion.ClearOptions();
        List<string> dropdownOptionTexts = new();
        int initSelectedRegionIndex = 0;
        for (int i = 0; i < GlobalNetworkingHelper.PhotonFusionRegionCodeListStatic.Count; i++)
        {
            string regionCode = GlobalNetworkingHelper.PhotonFusionRegionCodeListStatic[i];
            if (regionCode == PhotonAppSettings.Instance.AppSettings.FixedRegion)
            {
                initSelectedRegionIndex = i;
            }
            string regionLocalizedName = PhotonFusionRegionLocalization.GetRegionLocalizedName(regionCode);
            dropdownOptionTexts.Add(regionLocalizedName);
        }

        dropdownServerRegion.AddOptions(dropdownOptionTexts);
        dropdownServerRegion.value = initSelectedRegionIndex;
        // The listener is added after the initial value is set, so that assignment does not call
        // SetCurrentRegionCode. Later assignments of a different index, as in
        // ApplyStartGameConfig, do call it.
        dropdownServerRegion.onValueChanged.AddListener(OnServerRegionDropdownChanged);
    }

    private void RefreshServerRegionDropdown()
    {
        int selectedRegionIndex = 0;

        for (int i = 0; i < GlobalNetworkingHelper.PhotonFusionRegionCodeListStatic.Count; i++)
        {
            string regionCode = GlobalNetworkingHelper.PhotonFusionRegionCodeListStatic[i];
            if (regionCode == PhotonAppSettings.Instance.AppSettings.FixedRegion)
            {
                selectedRegionIndex = i;
            }
        }

        dropdownServerRegion.value = selectedRegionIndex;
    }

    private void OnSessionVisibilityToggleValueChanged(bool isOn)
    {
        // Every toggle change clears the typed password and the network password.
        // ApplyStartGameConfig therefore sets the password only after calling this.
        serverPasswordInputField.text = string.Empty;
        Mainframe.code.NetworkManager.ServerPassword = string.Empty;
        // The flag is stored on Matchmaking, and the password row is shown only when the toggle is
        // on.
        Matchmaking.IsNextCreateSessionVisible = isOn;
        serverPasswordRoot.gameObject.SetActive(isOn);
        LayoutRebuild();
    }

    /// <summary>
    /// Trimmed, unlike the raw text that SaveStartGameConfig stores and IsServerPasswordValid
    /// checks.
    /// </summary>
    private string ServerPassword => serverPasswordInputField.text.Trim();

    private void UpdateCreateGameButton()
    {
        // Host mode also needs a valid password; an empty one passes.
        bool canInteract = CurrentWorldEntry;
        if (IsSinglePlayer)
        {
            btnStartGame.interactable = canInteract;
            return;
        }
        //host
        canInteract &= IsServerPasswordValid(serverPasswordInputField.text);
        btnStartGame.interactable = canInteract;
    }

    private bool IsServerPasswordValid(string serverPassword)
    {
        // Rejects any character with a code above 127: "abc1" passes, "é" (233) fails, and an
        // empty string passes.
        if (serverPassword.Any(c => (int)c > 127)) //ensure small characters
        {
            return false;
        }
        return true;
    }

    public UIWorldSelectionEntry CurrentWorldEntry
    {
        get => _currentWorldEntry;
        // Setting an entry records its index and selects its world; null only clears the field.
        // Either way the buttons are refreshed.
        set
        {
            _currentWorldEntry = value;
            if (value)
            {
                this.Log($"CurrentWorldEntry: {value.WorldName} ({value.WorldIdentifier})");
                LastSelectedWorldIndex = value.Index;
                SelectWorld(value.WorldName, value.WorldIdentifier);
            }
            RefreshButtons();
        }
    }

    private void SelectWorld(string worldName, string worldIdentifier)
    {
        this.Log($"Selecting world: {worldIdentifier} {worldName}");
        SaveManager saveManager = Mainframe.code.SaveManager;
        // The save manager's current world changes first, so the loads below read that world. A
        // missing world setting file falls back to defaults.
        saveManager.SelectWorld(worldName, worldIdentifier);
        //ensure has world setting file
        if (!saveManager.TryLoadWorldSettingForCurrentWorld())
        {
            Mainframe.code.WorldManager.ApplyDefaultSettings();
        }
        // When no config loads, or in single-player, the default is applied. In single-player
        // ApplyStartGameConfig returns without changes.
        if (TryLoadLastTimeStartGameConfig(out StartGameConfig startGameConfig))
        {
            ApplyStartGameConfig(startGameConfig);
            return;
        }
        ApplyStartGameConfig(StartGameConfig.Default());
    }

    /// <summary>
    /// Always starts from the default and returns false in single-player without touching
    /// _currentStartGameConfig. Otherwise it also caches the loaded or default config in
    /// _currentStartGameConfig.
    /// </summary>
    public bool TryLoadLastTimeStartGameConfig(out StartGameConfig startGameConfig)
    {
        startGameConfig = StartGameConfig.Default();
        if (IsSinglePlayer)
        {
            return false;
        }

        SaveManager saveManager = Mainframe.code.SaveManager;
        if (saveManager.TryLoadStartGameConfigForCurrentWorld(out StartGameConfig loadedConfig))
        {
            startGameConfig = loadedConfig;
            _currentStartGameConfig = startGameConfig;
            return true;
        }
        this.LogWarning($"Failed to load start game config for {saveManager.CurrentWorldName} Apply default config");
        _currentStartGameConfig = startGameConfig;
        return false;
    }

    private void SaveStartGameConfig()
    {
        SaveManager saveManager = Mainframe.code.SaveManager;
        // Captures the controls as they are: region index, toggle state, untrimmed password text,
        // and the slider rounded to the nearest int (4.6 becomes 5).
        StartGameConfig startGameConfig = new()
        {
            regionIndex = dropdownServerRegion.value,
            isSessionVisible = toggleSessionVisibility.isOn,
            serverPassword = serverPasswordInputField.text,
            maxPlayerCapacity = Mathf.RoundToInt(sliderMaxPlayerCapacity.value)
        };
        saveManager.SaveStartGameConfigForCurrentWorld(startGameConfig);
    }

    public void ApplyStartGameConfig(StartGameConfig startGameConfig)
    {
        if (IsSinglePlayer)
        {
            return;
        }
        // Region comes first, which may fire the region listener. Visibility follows, with an
        // explicit handler call so the clearing runs even when isOn did not change. The password
        // must come after that clearing, and capacity last, clamped by the slider's range.
        dropdownServerRegion.value = startGameConfig.regionIndex;
        toggleSessionVisibility.isOn = startGameConfig.isSessionVisible;
        OnSessionVisibilityToggleValueChanged(startGameConfig.isSessionVisible);
        serverPasswordInputField.text = startGameConfig.serverPassword;
        sliderMaxPlayerCapacity.value = startGameConfig.maxPlayerCapacity;
        this.LogSuccess($"ApplyStartGameConfig: {startGameConfig}");
    }
}

/// <summary>
/// Per-world session options saved and loaded through SaveManager.
/// </summary>
[System.Serializable]
public struct StartGameConfig
{
    public int regionIndex;
    public bool isSessionVisible;
    public string serverPassword;
    public int maxPlayerCapacity;

    public override string ToString()
    {
        // The password shows as *** when set and empty otherwise, so logs never contain it.
        return $"{nameof(regionIndex)}: {regionIndex}, {nameof(isSessionVisible)}: {isSessionVisible}, {nameof(serverPassword)}: {(string.IsNullOrEmpty(serverPassword) ? string.Empty : "***")}, {nameof(maxPlayerCapacity)}: {maxPlayerCapacity}";
    }

    /// <summary>
    /// Defaults: region index 0, visible session, capacity 3, empty password.
    /// </summary>
    public static StartGameConfig Default()
    {
        return new()
        {
            regionIndex = 0,
            isSessionVisible = true,
            maxPlayerCapacity = 3,
            serverPassword = string.Empty
        };
    }
}
