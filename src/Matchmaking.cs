/*
 * Every runner comes from CreateRunner, which adds it to the helper's runner list. UseAsGameRunner
 * marks one runner as the game runner, while _lobbyRunner holds the current lobby runner.
 * LeaveLobby is awaited before a session starts, so the lobby runner is shut down unless it has
 * already become the game runner. Session list updates from the shared callback manager are passed
 * on through SessionListUpdated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts runners: hosts a world (single player or host), joins a listed or invited session, and
/// keeps a lobby runner for the server browser. A lobby runner that joins a session becomes the
/// game runner.
/// </summary>
public sealed class Matchmaking : MonoBehaviour
{
    /// <summary>
    /// Carries the runner and its session list unchanged each time the callback manager reports a
    /// new list.
    /// </summary>
    public event Action<NetworkRunner, List<SessionInfo>> SessionListUpdated;

    /// <summary>
    /// Set from the start of JoinLobby until its join attempt ends or the lobby is left. While it
    /// is set, JoinSession does not reuse the lobby runner.
    /// </summary>
    public bool IsJoiningToLobby { get; private set; }
    /// <summary>
    /// Read only by CreateSession, and single-player sessions stay hidden whatever it holds.
    /// </summary>
    public bool IsNextCreateSessionVisible { private get; set; } = true;

    private NetworkRunner _lobbyRunner;

    private GlobalNetworkingHelper GlobalNetworkingHelper => Mainframe.code.GlobalNetworkingHelper;
    private NetworkRunnerCallbackManager NetworkRunnerCallbackManager => Mainframe.code.NetworkRunnerCallbackManager;

    private void Start()
    {
        NetworkRunnerCallbackManager.SessionListUpdated -= OnSessionListUpdated;
        NetworkRunnerCallbackManager.SessionListUpdated += OnSessionListUpdated;
    }

    private void OnDestroy()
    {
        // When Mainframe.code is gone, the callback manager is not reached through it.
        if (Mainframe.code)
        {
            NetworkRunnerCallbackManager.SessionListUpdated -= OnSessionListUpdated;
        }
    }

    private void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionInfoList)
    {
        SessionListUpdated?.Invoke(runner, sessionInfoList);
    }

    /// <summary>
    /// The session starts closed; GlobalData opens it once the world is loaded. Only a hosted
    /// session can be listed in the lobby.
    /// </summary>
    public async void CreateSession(SessionRequest request)
    {
        BrideBexLogger.Log(this, $"CreateSession: {request}");
        // The lobby runner is dropped first, and the hosted session gets a freshly created runner.
        await LeaveLobby();
        PhotonAppSettingsHelper.UpdatePhotonAppSettings();

        WorldManager worldManager = Mainframe.code.WorldManager;
        // Null strings are sent as empty strings, and the password flag as 1 or 0.
        var sessionProperties = new Dictionary<string, SessionProperty>
        {
            { SessionPropertyKeyHelper.GetKey(SessionPropertyKey.DisplayName), request.DisplayName ?? string.Empty },
            { SessionPropertyKeyHelper.GetKey(SessionPropertyKey.WorldDescription), worldManager.WorldDescription ?? string.Empty },
            { SessionPropertyKeyHelper.GetKey(SessionPropertyKey.HasPassword), request.HasPassword ? 1 : 0 },
            { SessionPropertyKeyHelper.GetKey(SessionPropertyKey.ServerHostPlayerIdentifier), request.ServerHostPlayerIdentifier ?? string.Empty },
            { SessionPropertyKeyHelper.GetKey(SessionPropertyKey.WorldSettings), worldManager.CurrentWorldSettingProfile.GetStringRepresentation() },
        };

        NetworkRunner runner = CreateRunner();
        // The runner is marked as the game runner before StartGame, so the helper already points
        // at it while the session starts.
        UseAsGameRunner(runner);
        StartGameResult result = await runner.StartGame(new StartGameArgs()
        {
            GameMode = request.GameMode,
            SessionName = request.SessionName,
            SessionProperties = sessionProperties,
            PlayerCount = request.MaxPlayerCapacity,
            IsOpen = false,
            IsVisible = request.GameMode != GameMode.Single && IsNextCreateSessionVisible,
            Scene = SceneUtility.GetBuildIndexByScenePath(Mainframe.code.worldSceneName)
        });
        LogStartGameResult(nameof(CreateSession), result);
    }

    public async void JoinSession(SessionInfo sessionInfo)
    {
        if (sessionInfo == null)
        {
            BrideBexLogger.LogError(this, "JoinSession: no session");
            return;
        }

        BrideBexLogger.Log(this, $"JoinSession: {sessionInfo.Name}");
        // A lobby runner that has finished joining is reused for the session. One that is still
        // joining is not, and a new runner is created.
        NetworkRunner runner = _lobbyRunner && !IsJoiningToLobby ? _lobbyRunner : null;
        // Clearing the field keeps later LeaveLobby calls from shutting down the runner handed
        // over here.
        _lobbyRunner = null;
        if (!runner)
        {
            await LeaveLobby();
            runner = CreateRunner();
        }

        await StartClient(runner, sessionInfo.Name);
    }

    /// <summary>
    /// The invited session lives in the inviter's region, so that region becomes the current one
    /// before joining.
    /// </summary>
    public async void JoinSteamInviteSession(string session, string region)
    {
        BrideBexLogger.Log(this, $"JoinSteamInviteSession: {session} {region}");
        await LeaveLobby();

        int regionIndex = -1;
        // If several entries match, the last one wins. With no match, index 0 is used, which the
        // warning calls the best region.
        for (int i = 0; i < GlobalNetworkingHelper.PhotonFusionRegionCodeListStatic.Count; i++)
        {
            if (GlobalNetworkingHelper.PhotonFusionRegionCodeListStatic[i] == region)
            {
                regionIndex = i;
            }
        }

        if (regionIndex < 0)
        {
            BrideBexLogger.LogWarning(this, $"Unknown region {region}, using the best region");
            regionIndex = 0;
        }

        GlobalNetworkingHelper.SetCurrentRegionCode(regionIndex);
        await StartClient(CreateRunner(), session);
    }

    private async Task StartClient(NetworkRunner runner, string sessionName)
    {
        UseAsGameRunner(runner);
        StartGameResult result = await runner.StartGame(new StartGameArgs()
        {
            GameMode = GameMode.Client,
            SessionName = sessionName,
            DisableClientSessionCreation = true
        });
        LogStartGameResult(nameof(StartClient), result);
    }

    /// <summary>
    /// Any earlier lobby runner is shut down first, so only one lobby is joined at a time.
    /// </summary>
    public async Task JoinLobby(bool updatePhotonAppSettings)
    {
        await LeaveLobby();
        if (updatePhotonAppSettings)
        {
            PhotonAppSettingsHelper.UpdatePhotonAppSettings();
        }

        NetworkRunner runner = CreateRunner();
        // The runner is stored before the awaited join, so a LeaveLobby or JoinSession made during
        // the join can drop it or take it over.
        _lobbyRunner = runner;
        IsJoiningToLobby = true;
        try
        {
            StartGameResult result = await runner.JoinSessionLobby(SessionLobby.ClientServer);
            LogStartGameResult(nameof(JoinLobby), result);
            // A failed join is cleaned up only while this runner is still the lobby runner. If
            // another call has replaced it or taken it over, that caller owns it.
            if (!result.Ok && _lobbyRunner == runner)
            {
                await LeaveLobby();
            }
        }
        finally
        {
            // The flag stays set when a newer JoinLobby has installed a different lobby runner
            // whose own join is still under way.
            if (_lobbyRunner == runner || !_lobbyRunner)
            {
                IsJoiningToLobby = false;
            }
        }
    }

    public async void TryJoinLobby(bool updatePhotonAppSettings)
    {
        try
        {
            await JoinLobby(updatePhotonAppSettings);
        }
        catch (Exception e)
        {
            // An async void method has no caller to see the exception, so it is logged here and
            // the joining flag is cleared.
            IsJoiningToLobby = false;
            BrideBexLogger.LogError(this, $"JoinLobby failed: {e}");
        }
    }

    public async Task LeaveLobby()
    {
        // The field and the flag are cleared before the await, so calls made while shutdown runs
        // already see no lobby.
        NetworkRunner runner = _lobbyRunner;
        _lobbyRunner = null;
        IsJoiningToLobby = false;
        // A runner that has become the game runner keeps running, and only the lobby bookkeeping
        // is cleared.
        if (!runner || runner == GlobalNetworkingHelper.InstantiatedNetworkRunner)
        {
            return;
        }

        GlobalNetworkingHelper.NetworkRunners.Remove(runner);
        await runner.Shutdown();
    }

    private NetworkRunner CreateRunner()
    {
        // Without a configured prefab, a bare NetworkRunner is placed on a new object.
        NetworkRunner runner = GlobalNetworkingHelper.RunnerPrefab
            ? Instantiate(GlobalNetworkingHelper.RunnerPrefab)
            : new GameObject(nameof(NetworkRunner)).AddComponent<NetworkRunner>();
        // This keeps the runner alive when the world scene loads.
        DontDestroyOnLoad(runner.gameObject);
        runner.ProvideInput = true;
        runner.AddCallbacks(NetworkRunnerCallbackManager);
        GlobalNetworkingHelper.NetworkRunners.Add(runner);
        return runner;
    }

    private void UseAsGameRunner(NetworkRunner runner)
    {
        GlobalNetworkingHelper.InstantiatedNetworkRunner = runner;
        // Clearing IsRunnerShutdown marks the new game runner as live.
        GlobalNetworkingHelper.IsRunnerShutdown = false;
    }

    private void LogStartGameResult(string action, StartGameResult result)
    {
        if (result.Ok)
        {
            BrideBexLogger.LogSuccess(this, $"{action}: Ok");
        }
        else
        {
            BrideBexLogger.LogError(this, $"{action} failed: {result.ShutdownReason}");
        }
    }
}
