// Stand-in for Photon Fusion 1.x (networking library): NetworkRunner as an in-process server. Sessions live in a static list
// that lobbies see; clients join a host runner of the same process. Not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Fusion.Sockets;

namespace Fusion
{
    public sealed class NetworkRunner : MonoBehaviour
    {
        public enum States { Starting, Running, Shutdown }
        public delegate void OnBeforeSpawned(NetworkRunner runner, NetworkObject obj);

        static readonly List<SessionInfo> s_sessions = new List<SessionInfo>();
        static readonly List<NetworkRunner> s_lobbyRunners = new List<NetworkRunner>();
        static uint s_nextObjectId;

        // Host-side API: every session started in this process (Single/Host/Server), as a lobby sees them.
        public static IReadOnlyList<SessionInfo> Sessions => s_sessions;

        static NetworkRunner() => EngineHost.Resetting += ResetAll;

        // Host-side API for tests: forgets all sessions, lobbies and ids (runners still alive are marked shut down).
        // EngineHost.Reset calls it once this type is in use.
        public static void ResetAll()
        {
            foreach (var r in s_sessions.Select(s => s.Host).Concat(s_lobbyRunners).Where(r => !ReferenceEquals(r, null)).ToList())
                r.State = States.Shutdown;
            s_sessions.Clear();
            s_lobbyRunners.Clear();
            s_nextObjectId = 0;
            NetworkedState.Clear();
        }

        readonly List<INetworkRunnerCallbacks> _callbacks = new List<INetworkRunnerCallbacks>();
        readonly Dictionary<NetworkId, NetworkObject> _objects = new Dictionary<NetworkId, NetworkObject>();
        readonly Dictionary<PlayerRef, NetworkObject> _playerObjects = new Dictionary<PlayerRef, NetworkObject>();
        readonly Dictionary<PlayerRef, object> _inputs = new Dictionary<PlayerRef, object>();
        readonly Dictionary<PlayerRef, NetworkRunner> _clients = new Dictionary<PlayerRef, NetworkRunner>();
        internal readonly List<PlayerRef> Players = new List<PlayerRef>();
        NetworkRunner _host;
        SessionInfo _session;
        int _nextPlayerId;
        float _accumulator;

        public bool ProvideInput { get; set; } = true;
        public GameMode GameMode { get; private set; }
        public States State { get; private set; } = States.Shutdown;
        public bool IsRunning => State == States.Running;
        public bool IsForward => IsRunning;
        public bool IsServer => IsRunning && (GameMode == GameMode.Single || GameMode == GameMode.Host || GameMode == GameMode.Server);
        public bool IsClient => IsRunning && !IsServer;
        public bool IsSinglePlayer => IsRunning && GameMode == GameMode.Single;
        public PlayerRef LocalPlayer { get; private set; } = PlayerRef.None;
        public IEnumerable<PlayerRef> ActivePlayers => (_host ?? this).Players.ToList();
        public SessionInfo SessionInfo => _session ??= new SessionInfo();
        public LobbyInfo LobbyInfo { get; private set; }
        public NetworkProjectConfig Config => NetworkProjectConfig.Global;
        public int Tick { get; private set; }
        public float DeltaTime => 1f / Config.Simulation.TickRate;
        public float SimulationTime => Tick * DeltaTime;

        public void AddCallbacks(params INetworkRunnerCallbacks[] callbacks)
        {
            foreach (var c in callbacks) if (c != null && !_callbacks.Contains(c)) _callbacks.Add(c);
        }

        public void RemoveCallbacks(params INetworkRunnerCallbacks[] callbacks)
        {
            foreach (var c in callbacks) _callbacks.Remove(c);
        }

        void Raise(Action<INetworkRunnerCallbacks> call)
        {
            foreach (var c in _callbacks.ToArray())
            {
                if (c is UnityEngine.Object o && !o) continue;
                try { call(c); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        void AddOwnCallbacks() => AddCallbacks(GetComponents<INetworkRunnerCallbacks>());

        static string CurrentRegion => Photon.Realtime.PhotonAppSettings.Instance.AppSettings.FixedRegion ?? "";

        // ---------------- start / join ----------------

        public Task<StartGameResult> StartGame(StartGameArgs args)
        {
            if (State != States.Shutdown) return Task.FromResult(new StartGameResult { ShutdownReason = ShutdownReason.AlreadyRunning, ErrorMessage = "runner already started" });
            AddOwnCallbacks();
            s_lobbyRunners.Remove(this);
            State = States.Starting;
            GameMode = args.GameMode;
            if (!ReferenceEquals(transform.parent, null)) transform.SetParent(null);
            DontDestroyOnLoad(gameObject);

            if (GameMode == GameMode.AutoHostOrClient)
                GameMode = FindSession(args.SessionName, CurrentRegion) != null ? GameMode.Client : GameMode.Host;
            if (GameMode == GameMode.Client)
            {
                // A join completes on a later frame, as a connection to a host does.
                var joined = new TaskCompletionSource<StartGameResult>();
                EngineHost.Post(() => joined.TrySetResult(JoinAsClient(args)));
                return joined.Task;
            }
            return StartAsServer(args);
        }

        static SessionInfo FindSession(string name, string region) =>
            s_sessions.FirstOrDefault(s => name != null ? s.Name == name : s.Region == region && s.IsOpen && s.IsVisible);

        StartGameResult Fail(ShutdownReason reason, string message)
        {
            State = States.Shutdown;
            Raise(c => c.OnShutdown(this, reason));
            return new StartGameResult { ShutdownReason = reason, ErrorMessage = message };
        }

        Task<StartGameResult> StartAsServer(StartGameArgs args)
        {
            string name = string.IsNullOrEmpty(args.SessionName) ? Guid.NewGuid().ToString() : args.SessionName;
            if (s_sessions.Any(s => s.Name == name))
                return Task.FromResult(Fail(ShutdownReason.GameIdAlreadyExists, $"session '{name}' already exists"));

            bool single = GameMode == GameMode.Single;
            _session = new SessionInfo
            {
                Name = name,
                Region = CurrentRegion,
                IsValid = true,
                MaxPlayers = single ? 1 : args.PlayerCount ?? 10,
                Host = this,
            };
            _session.InitFlags(args.IsOpen ?? !single, args.IsVisible ?? !single);
            if (args.SessionProperties != null)
                foreach (var kv in args.SessionProperties) _session.Props[kv.Key] = kv.Value;
            s_sessions.Add(_session);

            LocalPlayer = _nextPlayerId++;
            Players.Add(LocalPlayer);
            Tick = 0;
            State = States.Running;
            NotifyLobbies();

            var done = new TaskCompletionSource<StartGameResult>();
            LoadScene(args.Scene, () =>
            {
                PlayerJoined(LocalPlayer);
                done.TrySetResult(new StartGameResult { ShutdownReason = ShutdownReason.Ok });
            });
            return done.Task;
        }

        StartGameResult JoinAsClient(StartGameArgs args)
        {
            var info = FindSession(args.SessionName, CurrentRegion);
            if (info == null || info.Host == null || !info.Host.IsRunning)
                return Fail(ShutdownReason.GameNotFound, $"session '{args.SessionName}' not found");
            if (!info.IsOpen) return Fail(ShutdownReason.GameClosed, $"session '{info.Name}' is closed");
            if (info.PlayerCount >= info.MaxPlayers) return Fail(ShutdownReason.GameIsFull, $"session '{info.Name}' is full");

            var host = info.Host;
            var request = new NetworkRunnerCallbackArgs.ConnectRequest();
            host.Raise(c => c.OnConnectRequest(host, request, null));
            if (request.Refused)
            {
                Raise(c => c.OnConnectFailed(this, default, NetConnectFailedReason.ServerRefused));
                return Fail(ShutdownReason.ConnectionRefused, "the host refused the connection");
            }

            _host = host;
            _session = info;
            LocalPlayer = host._nextPlayerId++;
            host.Players.Add(LocalPlayer);
            host._clients[LocalPlayer] = this;
            State = States.Running;
            Raise(c => c.OnConnectedToServer(this));
            Raise(c => c.OnSceneLoadStart(this));
            Raise(c => c.OnSceneLoadDone(this));
            host.PlayerJoined(LocalPlayer);
            NotifyLobbies();
            return new StartGameResult { ShutdownReason = ShutdownReason.Ok };
        }

        void LoadScene(SceneRef? scene, Action done)
        {
            if (scene is not SceneRef s || !s.IsValid) { done(); return; }
            Raise(c => c.OnSceneLoadStart(this));
            void Finish()
            {
                AttachSceneObjects();
                Raise(c => c.OnSceneLoadDone(this));
                done();
            }
            if (SceneManager.GetActiveScene().buildIndex == s.AsIndex) { Finish(); return; }

            void Loaded(Scene loaded, LoadSceneMode mode)
            {
                if (loaded.buildIndex != s.AsIndex) return;
                SceneManager.sceneLoaded -= Loaded;
                if (IsRunning) Finish();
            }
            SceneManager.sceneLoaded += Loaded;
            SceneManager.LoadScene(s.AsIndex);
        }

        // Network objects placed in the loaded scene become scene objects of this runner (behaviours without a NetworkObject get one).
        void AttachSceneObjects()
        {
            var objects = new List<NetworkObject>();
            foreach (var nb in FindObjectsOfType<NetworkBehaviour>(true))
            {
                if (nb.Object != null && nb.Object.IsValid) continue;
                var no = nb.GetComponentInParent<NetworkObject>(true) ?? nb.gameObject.AddComponent<NetworkObject>();
                if (!objects.Contains(no)) objects.Add(no);
            }
            foreach (var no in FindObjectsOfType<NetworkObject>(true))
                if (!no.IsValid && !objects.Contains(no)) objects.Add(no);
            foreach (var no in objects) Attach(no, PlayerRef.None, true, null);
        }

        // ---------------- lobby ----------------

        public Task<StartGameResult> JoinSessionLobby(SessionLobby sessionLobby, string lobbyID = null)
        {
            AddOwnCallbacks();
            LobbyInfo = new LobbyInfo { Name = lobbyID ?? sessionLobby.ToString(), Region = CurrentRegion, IsValid = true };
            if (!s_lobbyRunners.Contains(this)) s_lobbyRunners.Add(this);
            EngineHost.Post(() => { if (this && s_lobbyRunners.Contains(this)) SendSessionList(); });
            return Task.FromResult(new StartGameResult { ShutdownReason = ShutdownReason.Ok });
        }

        void SendSessionList()
        {
            var list = s_sessions.Where(s => s.IsVisible && s.Region == LobbyInfo.Region).ToList();
            Raise(c => c.OnSessionListUpdated(this, list));
        }

        internal static void NotifyLobbies()
        {
            foreach (var r in s_lobbyRunners.ToArray())
                if (r) r.SendSessionList();
        }

        // ---------------- players ----------------

        void PlayerJoined(PlayerRef player)
        {
            Raise(c => c.OnPlayerJoined(this, player));
            ForEachBehaviour<IPlayerJoined>(b => b.PlayerJoined(player));
        }

        void PlayerLeft(PlayerRef player)
        {
            if (!Players.Remove(player)) return;
            _clients.Remove(player);
            _playerObjects.Remove(player);
            _inputs.Remove(player);
            Raise(c => c.OnPlayerLeft(this, player));
            ForEachBehaviour<IPlayerLeft>(b => b.PlayerLeft(player));
            NotifyLobbies();
        }

        void ForEachBehaviour<T>(Action<T> call)
        {
            foreach (var no in _objects.Values.ToArray())
                foreach (var nb in no.NetworkedBehaviours)
                    if (nb is T t && nb)
                    {
                        try { call(t); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
        }

        internal NetworkRunner ClientOf(PlayerRef player) => _clients.TryGetValue(player, out var client) ? client : null;
        public bool IsPlayerValid(PlayerRef player) => (_host ?? this).Players.Contains(player);
        public void SetPlayerObject(PlayerRef player, NetworkObject obj) => (_host ?? this)._playerObjects[player] = obj;
        public NetworkObject GetPlayerObject(PlayerRef player) => TryGetPlayerObject(player, out var o) ? o : null;
        public bool TryGetPlayerObject(PlayerRef player, out NetworkObject obj) =>
            (_host ?? this)._playerObjects.TryGetValue(player, out obj) && obj;
        /// <summary>
        /// This stub ignores the call. In Fusion it keeps the object in the player's area of
        /// interest regardless of distance.
        /// </summary>
        public void SetPlayerAlwaysInterested(PlayerRef player, NetworkObject obj, bool alwaysInterested) { }
        /// <summary>
        /// This stub always returns 0. Fusion reports the measured round-trip time to that player.
        /// </summary>
        public double GetPlayerRtt(PlayerRef player) => 0;
        public PhysicsScene GetPhysicsScene() => Physics.defaultPhysicsScene;

        public void Disconnect(PlayerRef player)
        {
            if (!IsServer || player == LocalPlayer) return;
            if (_clients.TryGetValue(player, out var client)) client.Shutdown(false, ShutdownReason.DisconnectedByPluginLogic);
            else PlayerLeft(player);
        }

        // ---------------- spawn ----------------

        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null)
        {
            if (_host != null) return _host.Spawn(prefab, position, rotation, inputAuthority, onBeforeSpawned);
            // A Shared runner counts as a client here, so it cannot spawn. In Fusion every Shared
            // peer may spawn objects.
            if (!IsServer) { Debug.LogError("NetworkRunner.Spawn: only a running server can spawn"); return null; }
            if (!prefab) throw new ArgumentException("Spawn: the prefab has no NetworkObject");
            var clone = Instantiate(prefab, position ?? prefab.transform.position, rotation ?? prefab.transform.rotation);
            clone.NetworkGuid = prefab.NetworkGuid;
            Attach(clone, inputAuthority ?? PlayerRef.None, false, onBeforeSpawned);
            return clone;
        }

        public NetworkObject Spawn(GameObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null) =>
            Spawn(prefab ? prefab.GetComponent<NetworkObject>() : null, position, rotation, inputAuthority, onBeforeSpawned);

        public T Spawn<T>(T prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null) where T : SimulationBehaviour
        {
            var obj = Spawn(prefab ? prefab.GetComponent<NetworkObject>() : null, position, rotation, inputAuthority, onBeforeSpawned);
            return obj ? obj.GetComponent<T>() : null;
        }

        public NetworkObject Spawn(NetworkObjectGuid prefabGuid, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null) =>
            Spawn(NetworkObject.FindPrefab(prefabGuid) ?? throw new ArgumentException($"Spawn: no prefab with guid {prefabGuid}"), position, rotation, inputAuthority, onBeforeSpawned);

        void Attach(NetworkObject no, PlayerRef inputAuthority, bool sceneObject, OnBeforeSpawned onBeforeSpawned)
        {
            no.Runner = this;
            no.Id = new NetworkId(++s_nextObjectId);
            no.InputAuthority = inputAuthority;
            no.IsSceneObject = sceneObject;
            no.m_despawned = false;
            no.NetworkedBehaviours = no.GetComponentsInChildren<NetworkBehaviour>(true)
                .Where(nb => nb.GetComponentInParent<NetworkObject>(true) == no).ToArray();
            _objects[no.Id] = no;
            foreach (var nb in no.NetworkedBehaviours)
            {
                nb.Object = no;
                nb.Runner = this;
                NetworkedState.Prepare(nb);
            }
            onBeforeSpawned?.Invoke(this, no);
            foreach (var nb in no.NetworkedBehaviours)
            {
                try { nb.Spawned(); }
                catch (Exception e) { Debug.LogException(e); }
                NetworkedState.Snapshot(nb);
            }
            foreach (var nb in no.NetworkedBehaviours)
                if (nb is IAfterSpawned a)
                {
                    try { a.AfterSpawned(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        public void Despawn(NetworkObject obj)
        {
            if (!obj || obj.m_despawned) return;
            if (obj.Runner != this && obj.Runner) { obj.Runner.Despawn(obj); return; }
            Detach(obj, true);
            Destroy(obj.gameObject);
        }

        void Detach(NetworkObject obj, bool hasState)
        {
            obj.m_despawned = true;
            _objects.Remove(obj.Id);
            foreach (var kv in _playerObjects.Where(kv => kv.Value == obj).ToList()) _playerObjects.Remove(kv.Key);
            foreach (var nb in obj.NetworkedBehaviours)
            {
                if (!nb) continue;
                try { nb.Despawned(this, hasState); }
                catch (Exception e) { Debug.LogException(e); }
                NetworkedState.Forget(nb);
            }
        }

        public bool TryFindObject(NetworkId id, out NetworkObject obj)
        {
            if (_host != null) return _host.TryFindObject(id, out obj);
            if (_objects.TryGetValue(id, out obj) && obj && !obj.m_despawned) return true;
            obj = null;
            return false;
        }

        public NetworkObject FindObject(NetworkId id) => TryFindObject(id, out var o) ? o : null;

        internal bool TryGetInput(PlayerRef player, out object input) => _inputs.TryGetValue(player, out input) && input != null;

        // ---------------- simulation ----------------

        void Update()
        {
            if (!IsRunning) return;
            _accumulator = Math.Min(_accumulator + Time.deltaTime, DeltaTime * 10);
            while (_accumulator >= DeltaTime && IsRunning)
            {
                _accumulator -= DeltaTime;
                RunTick();
            }
        }

        void LateUpdate()
        {
            if (IsRunning && _host == null) DetectChanges();
        }

        void RunTick()
        {
            object local = null;
            if (ProvideInput)
            {
                var input = new NetworkInput();
                Raise(c => c.OnInput(this, input));
                local = input.Value;
            }
            if (_host != null) { _host._inputs[LocalPlayer] = local; return; }
            _inputs[LocalPlayer] = local;

            Tick++;
            foreach (var no in _objects.Values.ToArray())
            {
                if (!no)
                {
                    _objects.Remove(no.Id);
                    foreach (var nb in no.NetworkedBehaviours) NetworkedState.Forget(nb);
                    continue;
                }
                foreach (var nb in no.NetworkedBehaviours)
                {
                    if (!nb || !nb.isActiveAndEnabled) continue;
                    try { nb.FixedUpdateNetwork(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            DetectChanges();
        }

        void DetectChanges()
        {
            foreach (var no in _objects.Values.ToArray())
                if (no)
                    foreach (var nb in no.NetworkedBehaviours)
                        if (nb) NetworkedState.Detect(nb);
        }

        // ---------------- shutdown ----------------

        public Task Shutdown(bool destroyGameObject = true, ShutdownReason shutdownReason = ShutdownReason.Ok, bool forceShutdownProcedure = false)
        {
            s_lobbyRunners.Remove(this);
            LobbyInfo = null;
            if (State != States.Shutdown)
            {
                if (_host != null)
                {
                    var host = _host;
                    _host = null;
                    host.PlayerLeft(LocalPlayer);
                }
                else
                {
                    // Clients shut down here only get OnShutdown. This stub never raises
                    // OnDisconnectedFromServer, which Fusion raises on a client that loses its
                    // host.
                    foreach (var client in _clients.Values.ToList()) client.Shutdown(false, ShutdownReason.DisconnectedByPluginLogic);
                    foreach (var no in _objects.Values.ToList())
                    {
                        if (!no) continue;
                        Detach(no, true);
                        no.Runner = null;
                        if (!no.IsSceneObject) Destroy(no.gameObject);
                    }
                    _objects.Clear();
                    s_sessions.Remove(_session);
                }
                State = States.Shutdown;
                Players.Clear();
                _session = null;
                LocalPlayer = PlayerRef.None;
                NotifyLobbies();
                Raise(c => c.OnShutdown(this, shutdownReason));
            }
            if (destroyGameObject && this) Destroy(gameObject);
            return Task.CompletedTask;
        }
    }
}
