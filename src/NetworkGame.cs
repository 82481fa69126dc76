/*
 * Spawns this peer's player avatar through Fusion and, when at most one player is active, also
 * spawns the shared global data object. Spawned avatars are tracked per player in two dictionaries
 * that block duplicate spawns and are cleared together on despawn. Each network tick, the active
 * player count is recomputed from the non-null slots of the networked Players array.
 */
using System.Collections.Generic;
using UnityEngine;
using Fusion;
using System.Linq;
using Fusion.Sockets;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.Windows;
using UnityEngine.Rendering;
public sealed class NetworkGame : NetworkBehaviour, IPlayerJoined, IPlayerLeft
{
    public bool NeedselfInitialize = false;

    [SerializeField] private NetworkObject    FemaleDummyPrefab;
    [SerializeField] private NetworkObject    MaleDummyPrefab;
    [SerializeField] private NetworkObject    GlobalDataPrefab;
    private PlayerRef _localPlayer;
    /// <summary>
    /// Holds the player objects that were spawned successfully. SpawnPlayer checks this dictionary
    /// together with SpawnedDummys to refuse a second spawn for the same player.
    /// </summary>
    private Dictionary<PlayerRef, NetworkObject> _pendingPlayers = new();
    private Dictionary<string, NetworkObject> _disconnectedPlayers = new();
    private FusionCallbacksHandler _fusionCallbacks = new();
    /// <summary>
    /// A networked array with room for 255 entries, in which each non-null slot counts as one
    /// active player.
    /// </summary>
    [Networked, Capacity(255)] public NetworkArray<NetworkObject> Players { get; }
    public int ActivePlayerCount { get; private set; }
    public override void Spawned()
    {
    }
    public void Activate(NetworkRunner runner)
    {
        // The local player's avatar is spawned first. If the runner then reports one active player
        // or none, this peer also spawns the global data, as the first player in a session would.
        SpawnPlayer(runner.LocalPlayer, runner);
        Debug.Log ("Runner.ActivePlayers) " + runner.ActivePlayers.Count().ToString());
        if (runner.ActivePlayers.Count() <= 1)
        {
            runner.Spawn(GlobalDataPrefab);
        }
    }
    public int GetActivePlayerCount()
    {
        var Count = 0;
        // For example, slots [A, null, B] give a count of 2.
        foreach (var player in Players) if (player != null) Count++;
        return Count;
    }
    public override void FixedUpdateNetwork()
    {
        // Updated on every peer before the state authority check.
        ActivePlayerCount = GetActivePlayerCount();
        if (!Object.HasStateAuthority) return;
    }
    void IPlayerJoined.PlayerJoined(PlayerRef playerRef)
    {
        Debug.Log("PlayerJoined 3333333333333  " + playerRef.PlayerId.ToString());
        Debug.Log("PlayerJoined 444444444444444444  " + playerRef.PlayerId.ToString());
    }
    void IPlayerLeft.PlayerLeft(PlayerRef playerRef)
    {
    }
    private void Update()
    {
        if (Object == null) return;
        System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.InvariantCulture;
        Time.realtimeSinceStartup.ToString(cultureInfo);
        ActivePlayerCount.ToString(cultureInfo);
        (Time.deltaTime * 1000).ToString(cultureInfo);
    }
    private void SpawnPlayer(PlayerRef playerRef, NetworkRunner runner)
    {
        // The duplicate check comes first, because WorldSpawnPlayer uses Dictionary.Add, which
        // throws if the key already exists.
        if (_pendingPlayers.ContainsKey(playerRef) || SpawnedDummys.ContainsKey(playerRef))
        {
            Debug.Log(string.Format("Player for {0} is already spawned!", playerRef));
            return;
        }
        var networkManager = WorldSpawnPlayer(playerRef, runner);
        runner.SetPlayerObject(playerRef, networkManager);
        if (networkManager)
        {
            Debug.Log("player  " + networkManager.Id);
            // Only a successful spawn is kept always in the player's interest and recorded as
            // pending.
            runner.SetPlayerAlwaysInterested(playerRef, networkManager, true);
            _pendingPlayers[playerRef] = networkManager;
        }
    }
    public NetworkObject WorldSpawnPlayer(PlayerRef player, NetworkRunner runner)
    {
        NetworkObject networkObject = null;
        // The prefab is chosen by the local global player's IsFemale flag rather than by the given
        // player. The spawned object's input authority goes to that player.
        if (Global.code.Player.IsFemale)
        {
            networkObject = runner.Spawn(FemaleDummyPrefab, null, null, player);
        }
        else
        {
            networkObject = runner.Spawn(MaleDummyPrefab, null, null, player);
        }           

        if (networkObject)
        {
            SpawnedDummys.Add(player, networkObject);
        }                    

        return networkObject;
    }
    public void DeSpawnPlayer(PlayerRef player)
    {
        // An unknown player is ignored. A known one is despawned and removed from both
        // dictionaries.
        if (SpawnedDummys.TryGetValue(player, out var networkObject))
        {
            Runner.Despawn(networkObject);
            SpawnedDummys.Remove(player);
            _pendingPlayers.Remove(player);
        } 
    }
    void OnSceneLoadDown(NetworkRunner networkRunner)
    {
    }

    /// <summary>
    /// Maps each player to the avatar object WorldSpawnPlayer spawned for them.
    /// </summary>
    private Dictionary<PlayerRef, NetworkObject> SpawnedDummys = new();
}
