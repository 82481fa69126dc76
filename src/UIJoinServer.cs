/*
 * Drives the server browser panel: it lists sessions from the Fusion lobby, filters, sorts and
 * counts them, and lets the player change region and join. Session lists arrive through
 * OnSessionListUpdated, which keeps only valid, open, visible sessions from the fixed region in
 * _sessionInfoList. RefreshServerListDisplayWithFilters then rebuilds the entry objects and
 * _resultSessionList from that list, using the password, full-server and name filters and the
 * current sort order. Update sets the refreshing and no-server indicators each frame from
 * Matchmaking.IsJoiningToLobby. Opening, refreshing and changing region clear both lists and the
 * entry objects, and join the lobby again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Fusion.Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public sealed class UIJoinServer : MonoBehaviour
{
    /// <summary>
    /// Every usable session from the last accepted lobby update, before any filter or sort.
    /// </summary>
    private readonly List<SessionInfo> _sessionInfoList = new();

    [SerializeField]
    private GameObject refreshingServerListIndicator;

    [SerializeField]
    private GameObject noServerFoundIndicator;

    [Header("JoinServerPanel")]
    [SerializeField]
    private TextMeshProUGUI tmpServerCount;

    [SerializeField]
    private LocalizedString localizedServerCount;

    [SerializeField]
    private Button btnRefreshServer;

    [Header("Server Filters")]
    [SerializeField]
    private TMP_InputField serverNameInputField;

    [SerializeField]
    private Toggle toggleHideServersWithPassword;

    [SerializeField]
    private Toggle toggleHideServersWithFullPlayerCount;

    [SerializeField]
    private Button btnApplyFilters;

    [Header("Server List")]
    [SerializeField]
    private UISingleServerEntry pfUISingleServerEntry;

    [SerializeField]
    private Transform serverListContentRoot;

    [Header("Bottom Buttons")]
    [SerializeField]
    private Button btnBack;

    [SerializeField]
    private UIJoinServerConfirmation pfJoinServerConfirmation;

    [Header("Region Selection")]
    [SerializeField]
    private TMP_Dropdown dropdownServerRegionSelection;

    [Header("Server Sorting")]
    [SerializeField]
    private Button btnSortByPlayerCount;

    private enum PlayerCountSortOrder
    {
        None,
        Ascending,
        Descending,
    }

    /// <summary>
    /// Kept across refreshes and list updates until the sort button cycles it again.
    /// </summary>
    private PlayerCountSortOrder _playerCountSortOrder = PlayerCountSortOrder.None;

    /// <summary>
    /// Only the sessions that passed the filters and are shown; its count is the number displayed
    /// in the server count text.
    /// </summary>
    private List<SessionInfo> _resultSessionList = new();

    public Matchmaking Matchmaking => Mainframe.code.Matchmaking;

    private void Awake()
    {
        noServerFoundIndicator.SetActive(false);

        btnRefreshServer.onClick.AddListener(RefreshServer);

        btnSortByPlayerCount.onClick.AddListener(OnBtnSortByPlayerCount);

        btnApplyFilters.onClick.AddListener(RefreshServerListDisplayWithFilters);

        btnBack.onClick.AddListener(BtnBack);

        // Removing the handler before adding it keeps at most one subscription of this handler for
        // this instance.
        LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
        LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
    }

    private void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
    }

    void BtnBack()
    {
        Close();
        Mainframe.code.uiCharacterSelection.Open();
    }

    /// <summary>
    /// The region dropdown is built at once, but the count string waits for localization to finish
    /// initializing before it is resolved.
    /// </summary>
    private IEnumerator Start()
    {
        InitServerRegionDropdown();
        yield return LocalizationSettings.InitializationOperation;
        RefreshServerCountLocalizedString();
    }

    private void Update()
    {
        // Unity's bool check on the object, which is false when Matchmaking is missing or
        // destroyed.
        if (Matchmaking)
        {
            var isJoiningToLobby = Matchmaking.IsJoiningToLobby;
            refreshingServerListIndicator.SetActive(isJoiningToLobby);

            if (isJoiningToLobby)
            {
                noServerFoundIndicator.SetActive(false);
            }

            // Only shows the indicator when both lists are empty. Hiding it when servers exist is
            // left to RefreshServerListDisplayWithFilters.
            if (!isJoiningToLobby && _sessionInfoList.Count == 0 && _resultSessionList.Count == 0)
            {
                noServerFoundIndicator.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Clears the shown entries first, so stale servers vanish while Update shows the refreshing
    /// indicator. It then awaits leaving the lobby before joining it again.
    /// </summary>
    private async void RefreshServer()
    {
        _sessionInfoList.Clear();
        _resultSessionList.Clear();
        serverListContentRoot.DestroyAllChildren();

        await Matchmaking.LeaveLobby();
        await Matchmaking.JoinLobby(true);
    }

    private void RefreshServerCountLocalizedString()
    {
        if (localizedServerCount.IsEmpty)
        {
            BrideBexLogger.LogError(this, $"localizedServerCount is empty!");
            return;
        }

        // Creates a single-slot argument array when none exists so index 0 can hold the count. For
        // example, three shown servers set argument 0 to 3.
        if (localizedServerCount.Arguments == null || localizedServerCount.Arguments.Count == 0)
        {
            localizedServerCount.Arguments = new object[1];
        }

        localizedServerCount.Arguments[0] = _resultSessionList.Count;
        localizedServerCount.RefreshString();
    }

    private void RefreshServerCount()
    {
        RefreshServerCountLocalizedString();
        tmpServerCount.text = localizedServerCount.GetLocalizedString();
    }

    public void Open()
    {
        Refresh();

        // Not awaited; the panel becomes active while the lobby join is still in progress.
        Matchmaking.TryJoinLobby(true);

        gameObject.SetActive(true);
    }

    private void Refresh()
    {
        _sessionInfoList.Clear();
        _resultSessionList.Clear();
        serverListContentRoot.DestroyAllChildren();

        RefreshServerRegionDropdown();
        RefreshServerListDisplayWithFilters();
        RefreshServerCount();
    }

    public void Close()
    {
        // Not awaited; the panel is hidden immediately while leaving the lobby continues.
        Matchmaking.LeaveLobby();

        gameObject.SetActive(false);
    }

    public void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionInfoList)
    {
        Debug.Log(
            $"RunnerLobbyRegion {runner.LobbyInfo?.Region} AppSettingRegion {PhotonAppSettings.Instance.AppSettings.FixedRegion} SessionListUpdated List Count {sessionInfoList.Count}");

        // An empty update is ignored, so the previously shown servers stay listed.
        if (sessionInfoList.Count <= 0)
            return;

        _sessionInfoList.Clear();

        // Only the first session's region is compared. A mismatch drops the whole update after
        // _sessionInfoList has been cleared, while the displayed entries remain until the next
        // filter refresh.
        var serverRegion = sessionInfoList[0].Region;
        if (serverRegion != PhotonAppSettings.Instance.AppSettings.FixedRegion)
        {
            BrideBexLogger.LogWarning(this,
                $"Region mismatch! SessionInfo Region {serverRegion} AppSettingRegion {PhotonAppSettings.Instance.AppSettings.FixedRegion}");
            // Prevent showing servers in the wrong region, but still, there could be a race condition.
            return;
        }

        for (var i = 0; i < sessionInfoList.Count; i++)
        {
            var sessionInfo = sessionInfoList[i];

            if (!sessionInfo.IsValid || !sessionInfo.IsOpen || !sessionInfo.IsVisible)
                continue;

            _sessionInfoList.Add(sessionInfo);
        }

        RefreshServerListDisplayWithFilters();
    }

    private void RefreshServerListDisplayWithFilters()
    {
        serverListContentRoot.DestroyAllChildren();
        _resultSessionList.Clear();

        Debug.Log($"Session list updated: {_sessionInfoList.Count} total sessions");

        // With no raw sessions, the count is refreshed to 0 and the indicator is shown, unless a
        // lobby join is still running.
        if (_sessionInfoList.Count == 0)
        {
            RefreshServerCount();
            noServerFoundIndicator.SetActive(true);
            if (Matchmaking && Matchmaking.IsJoiningToLobby)
            {
                noServerFoundIndicator.SetActive(false);
            }

            return;
        }

        var hideServersWithPassword = toggleHideServersWithPassword.isOn;
        var hideServersWithFullPlayerCount = toggleHideServersWithFullPlayerCount.isOn;
        var keyword = serverNameInputField.text.Trim();

        // OrderBy is stable, so sessions with equal player counts keep the lobby order; None uses
        // the lobby order directly.
        var sortedSessions = _playerCountSortOrder switch
        {
            PlayerCountSortOrder.Ascending => _sessionInfoList.OrderBy(session => session.PlayerCount),
            PlayerCountSortOrder.Descending => _sessionInfoList.OrderByDescending(session => session.PlayerCount),
            _ => _sessionInfoList.AsEnumerable()
        };

        foreach (var eachSession in sortedSessions)
        {
            BrideBexLogger.Log(this,
                $"SessionInfo: Name:{eachSession.Name} Region{eachSession.Region} PlayerCount/MaxPlayers:{eachSession.PlayerCount}/{eachSession.MaxPlayers}");

            var hasPassword = false;
            // The HasPassword property is read as an int, and only 1 counts as protected. A
            // session without the property is treated as having no password.
            if (eachSession.Properties.TryGetValue(
                    SessionPropertyKeyHelper.GetKey(SessionPropertyKey.HasPassword),
                    out var sessionPropertyHasPassword))
            {
                hasPassword = (int)sessionPropertyHasPassword == 1;
            }

            var cond1 = hasPassword && hideServersWithPassword;
            if (cond1)
                continue;

            var playerCount = eachSession.PlayerCount;
            var maxPlayers = eachSession.MaxPlayers;
            // A session counts as full when playerCount >= maxPlayers. For example, 8/8 is hidden
            // and 7/8 is shown.
            var cond2 = hideServersWithFullPlayerCount && playerCount >= maxPlayers;
            if (cond2)
                continue;

            // The keyword was trimmed above, so a blank or whitespace-only search turns the name
            // filter off.
            var hasKeyword = !string.IsNullOrWhiteSpace(keyword);
            if (hasKeyword)
            {
                // Case-insensitive substring match on DisplayName; for example, keyword "eu"
                // matches "My EU Server". A session without a DisplayName property passes this
                // filter.
                if (eachSession.Properties.TryGetValue(
                        SessionPropertyKeyHelper.GetKey(SessionPropertyKey.DisplayName),
                        out var sessionPropertyServerName) &&
                    !((string)sessionPropertyServerName).Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    continue;
            }

            _resultSessionList.Add(eachSession);

            var uiSingleServerEntry = Instantiate(pfUISingleServerEntry, serverListContentRoot);
            uiSingleServerEntry.Init(eachSession);
            uiSingleServerEntry.name = eachSession.Name;
        }

        // Based on the filtered result. It is then forced off below while a lobby join is running.
        noServerFoundIndicator.SetActive(_resultSessionList.Count == 0);
        RefreshServerCount();
        if (Matchmaking && Matchmaking.IsJoiningToLobby)
        {
            noServerFoundIndicator.SetActive(false);
        }
    }

    public void OnServerEntrySelected(SessionInfo sessionInfo)
    {
        // Parented to this panel's parent, so the confirmation popup is a sibling of the panel
        // rather than its child.
        var uiServerInfoPopup = Instantiate(pfJoinServerConfirmation, transform.parent, false);
        uiServerInfoPopup.Init(sessionInfo);
    }

    public void JoinServer(SessionInfo sessionInfo)
    {
        // Clears the last-in-session flags and records the chosen session before joining. The join
        // is not awaited: the loading screen opens and Close leaves the lobby and hides this
        // panel.
        Mainframe.code.IsServerLastTimeInGameSession = false;
        Mainframe.code.SaveManager.IsServerLastTimeInGameSession = false;
        Mainframe.code.PrevSessionInfo = sessionInfo;

        Matchmaking.JoinSession(sessionInfo);

        Mainframe.code.uiLoadingScreen.Open();

        Close();
    }

    /// <summary>
    /// The index follows the order of PhotonFusionRegionCodeListStatic, the same order used to
    /// build the dropdown options.
    /// </summary>
    private void OnServerRegionSelectionChanged(int index)
    {
        Mainframe.code.GlobalNetworkingHelper.SetCurrentRegionCode(index);
        Matchmaking.TryJoinLobby(true);
        Refresh();
    }

    private void InitServerRegionDropdown()
    {
        dropdownServerRegionSelection.ClearOptions();

        var tempList = new List<string>();
        // Stays 0 when the fixed region is not in the code list, so the first option is selected.
        var cachedIndex = 0;
        for (var i = 0; i < GlobalNetworkingHelper.PhotonFusionRegionCodeListStatic.Count; i++)
        {
            var eachCode = GlobalNetworkingHelper.PhotonFusionRegionCodeListStatic[i];
            var eachRegionChoice = PhotonFusionRegionLocalization.GetRegionLocalizedName(eachCode);

            if (eachCode == PhotonAppSettings.Instance.AppSettings.FixedRegion)
            {
                cachedIndex = i;
            }

            tempList.Add(eachRegionChoice);
        }

        dropdownServerRegionSelection.AddOptions(tempList);
        // The value is set before the listener is attached, so the initial selection does not
        // trigger OnServerRegionSelectionChanged.
        dropdownServerRegionSelection.value = cachedIndex;
        dropdownServerRegionSelection.onValueChanged.AddListener(OnServerRegionSelectionChanged);
    }

    void RefreshServerRegionDropdown()
    {
        // refresh selected region if it has changed from auto selecting region
        var index = 0;
        for (var i = 0; i < GlobalNetworkingHelper.PhotonFusionRegionCodeListStatic.Count; i++)
        {
            if (GlobalNetworkingHelper.PhotonFusionRegionCodeListStatic[i] ==
                PhotonAppSettings.Instance.AppSettings.FixedRegion)
            {
                index = i;
            }
        }

        // The listener is attached by now, so a changed index fires
        // OnServerRegionSelectionChanged. That handler calls Refresh and reaches here again with
        // the same index, so the event does not fire a second time.
        dropdownServerRegionSelection.value = index;
    }

    /// <summary>
    /// Only re-selects the current region; the option labels built in InitServerRegionDropdown are
    /// not rebuilt here.
    /// </summary>
    private void OnSelectedLocaleChanged(Locale locale)
    {
        RefreshServerRegionDropdown();
    }

    /// <summary>
    /// Cycles through None, Ascending and Descending and shows the list in that order.
    /// </summary>
    private void OnBtnSortByPlayerCount()
    {
        // The default arm throws only for a value outside the three declared members.
        var nextSortOrder = _playerCountSortOrder switch
        {
            PlayerCountSortOrder.None => PlayerCountSortOrder.Ascending,
            PlayerCountSortOrder.Ascending => PlayerCountSortOrder.Descending,
            PlayerCountSortOrder.Descending => PlayerCountSortOrder.None,
            _ => throw new ArgumentOutOfRangeException()
        };

        _playerCountSortOrder = nextSortOrder;
        RefreshServerListDisplayWithFilters();
    }
}
