/*
 * Receives every Photon Fusion runner callback through INetworkRunnerCallbacks and re-raises it as
 * a C# event, so components subscribe to just the callbacks they need. Each handler logs the
 * callback, except input and missing input, and then invokes the matching event with the same
 * arguments; with no subscribers the call does nothing. Subscribers run synchronously inside the
 * runner's callback in subscription order, and an exception in one stops the ones after it.
 */
using System;
using System.Collections.Generic;
using Fusion;
using Fusion.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class NetworkRunnerCallbackManager : MonoBehaviour, INetworkRunnerCallbacks
{
    /// <summary>
    /// One event per callback, named after it without the On prefix; NetworkManager subscribes to
    /// ConnectedToServer, SceneLoadDone and Shutdown.
    /// </summary>
    public event Action<NetworkRunner, PlayerRef> PlayerJoined;
    public event Action<NetworkRunner, PlayerRef> PlayerLeft;
    public event Action<NetworkRunner, NetworkInput> Input;
    public event Action<NetworkRunner, PlayerRef, NetworkInput> InputMissing;
    public event Action<NetworkRunner, ShutdownReason> Shutdown;
    public event Action<NetworkRunner> ConnectedToServer;
    public event Action<NetworkRunner> DisconnectedFromServer;
    public event Action<NetworkRunner, NetworkRunnerCallbackArgs.ConnectRequest, byte[]> ConnectRequest;
    public event Action<NetworkRunner, NetAddress, NetConnectFailedReason> ConnectFailed;
    public event Action<NetworkRunner, SimulationMessagePtr> UserSimulationMessage;
    public event Action<NetworkRunner, List<SessionInfo>> SessionListUpdated;
    public event Action<NetworkRunner, Dictionary<string, object>> CustomAuthenticationResponse;
    public event Action<NetworkRunner, HostMigrationToken> HostMigration;
    public event Action<NetworkRunner, PlayerRef, ArraySegment<byte>> ReliableDataReceived;
    public event Action<NetworkRunner> SceneLoadDone;
    public event Action<NetworkRunner> SceneLoadStart;

    public void OnPlayerJoined(NetworkRunner runner, PlayerRef player)
    {
        BrideBexLogger.Log(this, $"OnPlayerJoined: {player}");
        PlayerJoined?.Invoke(runner, player);
    }

    public void OnPlayerLeft(NetworkRunner runner, PlayerRef player)
    {
        BrideBexLogger.Log(this, $"OnPlayerLeft: {player}");
        PlayerLeft?.Invoke(runner, player);
    }

    /// <summary>
    /// Input and missing-input callbacks fire every tick and are relayed without logging.
    /// </summary>
    public void OnInput(NetworkRunner runner, NetworkInput input)
    {
        Input?.Invoke(runner, input);
    }

    public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input)
    {
        InputMissing?.Invoke(runner, player, input);
    }

    public void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason)
    {
        BrideBexLogger.Log(this, $"OnShutdown: {shutdownReason}");
        // Subscribers here include NetworkManager.OnShutdown, which may open the shutdown dialog.
        Shutdown?.Invoke(runner, shutdownReason);
    }

    public void OnConnectedToServer(NetworkRunner runner)
    {
        BrideBexLogger.Log(this, $"OnConnectedToServer");
        ConnectedToServer?.Invoke(runner);
    }

    public void OnDisconnectedFromServer(NetworkRunner runner)
    {
        BrideBexLogger.Log(this, $"OnDisconnectedFromServer");
        DisconnectedFromServer?.Invoke(runner);
    }

    public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token)
    {
        // Interpolating the byte[] token prints its type name, not its contents.
        BrideBexLogger.Log(this, $"OnConnectRequest: {request} {token}");
        ConnectRequest?.Invoke(runner, request, token);
    }

    public void OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason)
    {
        BrideBexLogger.Log(this, $"OnConnectFailed: {remoteAddress} {reason}");
        ConnectFailed?.Invoke(runner, remoteAddress, reason);
    }

    public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message)
    {
        BrideBexLogger.Log(this, $"OnUserSimulationMessage: {message}");
        UserSimulationMessage?.Invoke(runner, message);
    }

    public void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList)
    {
        // Logs only the count; the same list object is passed on to subscribers.
        BrideBexLogger.Log(this, $"OnSessionListUpdated: {sessionList.Count}");
        SessionListUpdated?.Invoke(runner, sessionList);
    }

    public void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data)
    {
        // The dictionary interpolates as its type name, so the log shows no keys or values.
        BrideBexLogger.Log(this, $"OnCustomAuthenticationResponse: {data}");
        CustomAuthenticationResponse?.Invoke(runner, data);
    }

    public void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken)
    {
        BrideBexLogger.Log(this, $"OnHostMigration: {hostMigrationToken}");
        HostMigration?.Invoke(runner, hostMigrationToken);
    }

    public void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ArraySegment<byte> data)
    {
        // ArraySegment interpolates as its type name, so the payload itself is not logged.
        BrideBexLogger.Log(this, $"OnReliableDataReceived: {player} {data}");
        ReliableDataReceived?.Invoke(runner, player, data);
    }

    public void OnSceneLoadDone(NetworkRunner runner)
    {
        // The scene name is read from SceneManager's active scene at the moment the callback
        // fires.
        BrideBexLogger.Log(this, $"OnSceneLoadDone " + SceneManager.GetActiveScene().name);
        SceneLoadDone?.Invoke(runner);
    }

    public void OnSceneLoadStart(NetworkRunner runner)
    {
        BrideBexLogger.Log(this, $"OnSceneLoadStart " + SceneManager.GetActiveScene().name);
        SceneLoadStart?.Invoke(runner);
    }
}
