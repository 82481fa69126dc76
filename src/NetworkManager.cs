/*
 * Listens to the runner callback relay for connection, scene-load and shutdown events, logging
 * them and keeping the latest session info and shutdown reasons. On a shutdown that is not an
 * expected one, it shows the shutdown dialog, closing in-game UI or the loading screen first.
 */
using Fusion;
using UnityEngine;

public sealed class NetworkManager : MonoBehaviour
{
    private SessionInfo _sessionInfo;

    public string ClientInputPassword { get; set; } = string.Empty;
    public string ServerPassword { get; set; } = string.Empty;

    private NetworkRunnerCallbackManager NetworkRunnerCallbackManager => Mainframe.code.NetworkRunnerCallbackManager;

    private void Start()
    {
        // Removing before adding keeps exactly one subscription per handler, even if one already
        // exists.
        NetworkRunnerCallbackManager.ConnectedToServer -= OnConnectedToServer;
        NetworkRunnerCallbackManager.ConnectedToServer += OnConnectedToServer;

        NetworkRunnerCallbackManager.SceneLoadDone -= OnSceneLoadDone;
        NetworkRunnerCallbackManager.SceneLoadDone += OnSceneLoadDone;

        NetworkRunnerCallbackManager.Shutdown -= OnShutdown;
        NetworkRunnerCallbackManager.Shutdown += OnShutdown;
    }

    private void OnSceneLoadDone(NetworkRunner runner)
    {
        BrideBexLogger.Log(this, $"OnSceneLoadDone");
    }

    private void OnConnectedToServer(NetworkRunner runner)
    {
        _sessionInfo = runner.SessionInfo;
        BrideBexLogger.Log(this, $"OnConnectedToServer: {_sessionInfo}");
    }

    public ShutdownReason LastShutdownReason { get; private set; }
    /// <summary>
    /// Set by callers before they shut the runner down; LogOutFromWorld or UserManualDisconnect
    /// together with ShutdownReason.Ok suppresses the dialog.
    /// </summary>
    public RunnerShutdownExtraReason LastExtraShutdownReason { get; set; }

    private void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason)
    {
        // Set before any early return, so the flag is raised on every shutdown.
        Mainframe.code.GlobalNetworkingHelper.IsRunnerShutdown = true;

        LastShutdownReason = shutdownReason;
        BrideBexLogger.LogWarning(this, $"OnShutdown: {shutdownReason}, ExtraReason: {LastExtraShutdownReason}");

        switch (LastExtraShutdownReason)
        {
            case RunnerShutdownExtraReason.LogOutFromWorld:
            case RunnerShutdownExtraReason.UserManualDisconnect:
            {
                if (shutdownReason == ShutdownReason.Ok)
                {
                    return;
                }

                break;
            }
        }

        // In game, all UI is closed before the dialog opens; outside the game, the dialog appears
        // only if the loading screen was showing, otherwise nothing is shown.
        if (Global.code)
        {
            Global.code.CloseAllUI(true);

            OpenUIRunnerShutDown();
        }
        else
        {
            if (Mainframe.code.uiLoadingScreen.gameObject.activeSelf)
            {
                Mainframe.code.uiLoadingScreen.Close();

                OpenUIRunnerShutDown();
            }
        }

        void OpenUIRunnerShutDown()
        {
            Mainframe.code.UIRunnerShutDown.Open();
            Mainframe.code.UIRunnerShutDown.Init(shutdownReason);
        }
    }
}
