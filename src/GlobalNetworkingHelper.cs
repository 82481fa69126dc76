using System.Collections.Generic;
using Fusion;
using Fusion.Photon.Realtime;
using UnityEngine;

/// <summary>
/// Knows the runner of the current game session and what this peer is in it. A single-player game
/// is the server of its own session, so the server checks are true there too.
/// </summary>
public sealed class GlobalNetworkingHelper : MonoBehaviour
{
    /// <summary>
    /// Same order as the region dropdowns. The empty code lets Photon pick the best region.
    /// </summary>
    public static IReadOnlyList<string> PhotonFusionRegionCodeListStatic { get; } = new[]
    {
        "", "asia", "cn", "jp", "eu", "sa", "kr", "us", "usw"
    };

    [SerializeField] private NetworkRunner runnerPrefab;
    public NetworkRunner RunnerPrefab => runnerPrefab;

    public NetworkRunner InstantiatedNetworkRunner { get; set; }
    public List<NetworkRunner> NetworkRunners { get; } = new List<NetworkRunner>();

    public bool IsSinglePlayerTesting { get; set; }
    public bool IsRunnerShutdown { get; set; }

    private bool IsInGameSession => InstantiatedNetworkRunner && InstantiatedNetworkRunner.IsRunning && !IsRunnerShutdown;
    public bool IsServerAndInGameSession => IsInGameSession && InstantiatedNetworkRunner.IsServer;
    public bool IsClientAndInGameSession => IsInGameSession && !InstantiatedNetworkRunner.IsServer;
    public bool IsInSinglePlayerGameSession => IsInGameSession && InstantiatedNetworkRunner.GameMode == GameMode.Single;
    public PlayerRef? LocalPlayerRef => IsInGameSession ? InstantiatedNetworkRunner.LocalPlayer : null;

    public string CurrentRegionCode { get; private set; } = string.Empty;

    private void Awake()
    {
        CurrentRegionCode = PhotonAppSettings.Instance.AppSettings.FixedRegion ?? string.Empty;
    }

    private void Start()
    {
        Mainframe.code.NetworkRunnerCallbackManager.Shutdown -= OnRunnerShutdown;
        Mainframe.code.NetworkRunnerCallbackManager.Shutdown += OnRunnerShutdown;
    }

    private void OnDestroy()
    {
        if (Mainframe.code)
        {
            Mainframe.code.NetworkRunnerCallbackManager.Shutdown -= OnRunnerShutdown;
        }
    }

    private void OnRunnerShutdown(NetworkRunner runner, ShutdownReason shutdownReason)
    {
        NetworkRunners.Remove(runner);
        NetworkRunners.RemoveAll(r => !r);
    }

    /// <summary>
    /// index is a position in PhotonFusionRegionCodeListStatic. The Photon app settings follow at
    /// once, so the next lobby or session uses the new region.
    /// </summary>
    public void SetCurrentRegionCode(int index)
    {
        if (index < 0 || index >= PhotonFusionRegionCodeListStatic.Count)
        {
            BrideBexLogger.LogError(this, $"Region index {index} out of range");
            return;
        }

        CurrentRegionCode = PhotonFusionRegionCodeListStatic[index];
        PhotonAppSettingsHelper.UpdatePhotonAppSettings();
    }
}
