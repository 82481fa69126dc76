// Stand-in for Photon Fusion 1.x (networking library): value types, attributes, enums and callback interfaces. Not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fusion
{
    public struct PlayerRef : IEquatable<PlayerRef>
    {
        readonly int _raw; // player id + 1, so default is None
        PlayerRef(int playerId) { _raw = playerId + 1; }
        public static PlayerRef None => default;
        public int PlayerId => _raw - 1;
        public int RawEncoded => _raw;
        public bool IsValid => PlayerId >= 0;
        public bool IsNone => _raw == 0;
        public static implicit operator PlayerRef(int playerId) => new PlayerRef(playerId);
        public static implicit operator int(PlayerRef p) => p.PlayerId;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a._raw == b._raw;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a._raw != b._raw;
        public bool Equals(PlayerRef other) => _raw == other._raw;
        public override bool Equals(object obj) => obj is PlayerRef p && p._raw == _raw;
        public override int GetHashCode() => _raw;
        public override string ToString() => IsNone ? "[Player:None]" : $"[Player:{PlayerId}]";
    }

    public struct NetworkId : IEquatable<NetworkId>
    {
        public uint Raw;
        public NetworkId(uint raw) { Raw = raw; }
        public bool IsValid => Raw != 0;
        public static bool operator ==(NetworkId a, NetworkId b) => a.Raw == b.Raw;
        public static bool operator !=(NetworkId a, NetworkId b) => a.Raw != b.Raw;
        public bool Equals(NetworkId other) => Raw == other.Raw;
        public override bool Equals(object obj) => obj is NetworkId n && n.Raw == Raw;
        public override int GetHashCode() => (int)Raw;
        public override string ToString() => $"[Id:{Raw}]";
    }

    public struct NetworkObjectGuid : IEquatable<NetworkObjectGuid>
    {
        public Guid Value;
        public NetworkObjectGuid(Guid value) { Value = value; }
        public bool IsValid => Value != Guid.Empty;
        public static bool operator ==(NetworkObjectGuid a, NetworkObjectGuid b) => a.Value == b.Value;
        public static bool operator !=(NetworkObjectGuid a, NetworkObjectGuid b) => a.Value != b.Value;
        public bool Equals(NetworkObjectGuid other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkObjectGuid g && g.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString("N");
    }

    public struct SceneRef : IEquatable<SceneRef>
    {
        readonly int _raw; // build index + 1, so default is None
        SceneRef(int index) { _raw = index + 1; }
        public static SceneRef None => default;
        public static SceneRef FromIndex(int index) => new SceneRef(index);
        public int AsIndex => _raw - 1;
        public bool IsValid => _raw > 0;
        public static implicit operator SceneRef(int index) => new SceneRef(index);
        public static bool operator ==(SceneRef a, SceneRef b) => a._raw == b._raw;
        public static bool operator !=(SceneRef a, SceneRef b) => a._raw != b._raw;
        public bool Equals(SceneRef other) => _raw == other._raw;
        public override bool Equals(object obj) => obj is SceneRef s && s._raw == _raw;
        public override int GetHashCode() => _raw;
        public override string ToString() => IsValid ? $"[Scene:{AsIndex}]" : "[Scene:None]";
    }

    public enum GameMode { Single = 1, Shared, Server, Host, Client, AutoHostOrClient }

    public enum ShutdownReason
    {
        Ok, Error, IncompatibleConfiguration, ServerInRoom, DisconnectedByPluginLogic, GameClosed, GameNotFound,
        MaxCcuReached, InvalidRegion, GameIdAlreadyExists, GameIsFull, InvalidAuthentication, CustomAuthenticationFailed,
        AuthenticationTicketExpired, PhotonCloudTimeout, AlreadyRunning, InvalidArguments, HostMigration, ConnectionTimeout,
        ConnectionRefused, OperationTimeout, OperationCanceled
    }

    public enum InterpolationDataSources { Auto, NoInterpolation, Snapshots, Predicted }

    [Flags] public enum RpcSources { StateAuthority = 1, InputAuthority = 2, Proxies = 4, All = 7 }
    [Flags] public enum RpcTargets { StateAuthority = 1, InputAuthority = 2, Proxies = 4, All = 7 }
    public enum RpcChannel { Reliable, Unreliable }
    public enum RpcHostMode { SourceIsServer, SourceIsHostPlayer }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        public RpcAttribute() : this(RpcSources.All, RpcTargets.All) { }
        public RpcAttribute(RpcSources sources, RpcTargets targets) { Sources = sources; Targets = targets; }
        public RpcSources Sources { get; }
        public RpcTargets Targets { get; }
        public RpcChannel Channel { get; set; }
        public bool InvokeLocal { get; set; } = true;
        public bool InvokeResim { get; set; }
        public bool TickAligned { get; set; } = true;
        public RpcHostMode HostMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class RpcTargetAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NetworkedAttribute : Attribute
    {
        public string OnChanged { get; set; }
        public string Default { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class CapacityAttribute : Attribute
    {
        public CapacityAttribute(int length) { Length = length; }
        public int Length { get; }
    }

    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public sealed class NetworkStructWeavedAttribute : Attribute
    {
        public NetworkStructWeavedAttribute(int wordCount) { WordCount = wordCount; }
        public int WordCount { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DefaultForPropertyAttribute : Attribute
    {
        public DefaultForPropertyAttribute(string propertyName, int wordOffset, int wordCount)
        {
            PropertyName = propertyName; WordOffset = wordOffset; WordCount = wordCount;
        }
        public string PropertyName { get; }
        public int WordOffset { get; }
        public int WordCount { get; }
    }

    public interface INetworkStruct { }

    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class UnsafeValueTypeAttribute : Attribute { }
    public interface INetworkInput : INetworkStruct { }

    public class NetworkInput
    {
        internal object Value;
        public void Set<T>(T input) where T : struct, INetworkInput => Value = input;
    }

    public interface IPlayerJoined { void PlayerJoined(PlayerRef player); }
    public interface IPlayerLeft { void PlayerLeft(PlayerRef player); }
    public interface IAfterSpawned { void AfterSpawned(); }

    public interface INetworkRunnerCallbacks
    {
        void OnPlayerJoined(NetworkRunner runner, PlayerRef player);
        void OnPlayerLeft(NetworkRunner runner, PlayerRef player);
        void OnInput(NetworkRunner runner, NetworkInput input);
        void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input);
        void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason);
        void OnConnectedToServer(NetworkRunner runner);
        void OnDisconnectedFromServer(NetworkRunner runner);
        void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token);
        void OnConnectFailed(NetworkRunner runner, Sockets.NetAddress remoteAddress, Sockets.NetConnectFailedReason reason);
        void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message);
        void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList);
        void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data);
        void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken);
        void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ArraySegment<byte> data);
        void OnSceneLoadDone(NetworkRunner runner);
        void OnSceneLoadStart(NetworkRunner runner);
    }

    public static class NetworkRunnerCallbackArgs
    {
        public sealed class ConnectRequest
        {
            internal bool Refused;
            public void Accept() => Refused = false;
            public void Refuse() => Refused = true;
            public override string ToString() => "ConnectRequest";
        }
    }

    public struct SimulationMessagePtr { }

    /// <summary>
    /// An empty class that carries no migration data, unlike Fusion's token, which holds the state
    /// needed to restart a session after host migration.
    /// </summary>
    public sealed class HostMigrationToken { }

    // Networked fixed-capacity string: holds the text, cut to the capacity of TSize.
    public struct NetworkString<TSize> : IEquatable<NetworkString<TSize>> where TSize : unmanaged, IFixedStorage
    {
        string _value;
        public NetworkString(string value) { _value = Cut(value); }
        static string Cut(string v) { int cap = default(TSize).Capacity; return v != null && v.Length > cap ? v.Substring(0, cap) : v; }
        public string Value { get => _value ?? ""; set => _value = Cut(value); }
        public static implicit operator NetworkString<TSize>(string s) => new NetworkString<TSize>(s);
        public static implicit operator string(NetworkString<TSize> s) => s.Value;
        public static bool operator ==(NetworkString<TSize> a, NetworkString<TSize> b) => a.Value == b.Value;
        public static bool operator !=(NetworkString<TSize> a, NetworkString<TSize> b) => a.Value != b.Value;
        public bool Equals(NetworkString<TSize> other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkString<TSize> s && s.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }

    public interface IFixedStorage { int Capacity { get; } }
    public struct _16 : IFixedStorage { public int Capacity => 16; }
    public struct _32 : IFixedStorage { public int Capacity => 32; }
    public struct _64 : IFixedStorage { public int Capacity => 64; }
    public struct _128 : IFixedStorage { public int Capacity => 128; }

    // Fixed-length networked array: a view over shared storage (sized from [Capacity] at spawn).
    public readonly struct NetworkArray<T> : IEnumerable<T>
    {
        readonly T[] _items;
        public NetworkArray(int length) { _items = new T[length]; }
        public int Length => _items?.Length ?? 0;
        public T Get(int index) => _items[index];
        public T Set(int index, T value) => _items[index] = value;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public void Clear() { if (_items != null) Array.Clear(_items, 0, _items.Length); }
        public void CopyFrom(IList<T> source, int sourceOffset, int count) { for (int i = 0; i < count; i++) _items[i] = source[sourceOffset + i]; }
        public T[] ToArray() => _items == null ? Array.Empty<T>() : (T[])_items.Clone();
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(_items ?? Array.Empty<T>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => $"NetworkArray<{typeof(T).Name}>[{Length}]";
    }

    // Networked dictionary of fixed capacity: a view over shared storage.
    public readonly struct NetworkDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        readonly Dictionary<TKey, TValue> _items;
        readonly int _capacity;
        public NetworkDictionary(int capacity) { _items = new Dictionary<TKey, TValue>(); _capacity = capacity; }
        public int Count => _items?.Count ?? 0;
        public int Capacity => _capacity;
        public void Add(TKey key, TValue value)
        {
            if (_items == null || _items.Count >= _capacity) throw new InvalidOperationException("NetworkDictionary is full");
            _items.Add(key, value);
        }
        public bool TryGet(TKey key, out TValue value)
        {
            value = default;
            return _items != null && _items.TryGetValue(key, out value);
        }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() =>
            ((IEnumerable<KeyValuePair<TKey, TValue>>)_items ?? Array.Empty<KeyValuePair<TKey, TValue>>()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Passed to [Networked(OnChanged)] callbacks.
    public struct Changed<T> where T : NetworkBehaviour
    {
        readonly Action<bool> _load;
        internal Changed(T behaviour, Action<bool> load) { Behaviour = behaviour; _load = load; }
        public T Behaviour { get; }
        /// <summary>
        /// When the stub's change detection passes no loader (array properties or properties
        /// without a setter), LoadOld and LoadNew do nothing, whereas in Fusion they swap the
        /// behaviour's networked state to the previous or current values.
        /// </summary>
        public void LoadOld() => _load?.Invoke(true);
        public void LoadNew() => _load?.Invoke(false);
    }

    public sealed class SessionProperty
    {
        public object PropertyValue { get; }
        SessionProperty(object v) { PropertyValue = v; }
        public bool IsInt => PropertyValue is int;
        public bool IsString => PropertyValue is string;
        public bool IsBool => PropertyValue is bool;
        public static implicit operator SessionProperty(int v) => new SessionProperty(v);
        public static implicit operator SessionProperty(string v) => new SessionProperty(v);
        public static implicit operator SessionProperty(bool v) => new SessionProperty(v);
        public static explicit operator int(SessionProperty p) => (int)p.PropertyValue;
        public static explicit operator string(SessionProperty p) => (string)p.PropertyValue;
        public static explicit operator bool(SessionProperty p) => (bool)p.PropertyValue;
        public override string ToString() => $"{PropertyValue}";
    }

    public sealed class SessionInfo
    {
        bool _isOpen = true, _isVisible = true;
        internal Dictionary<string, SessionProperty> Props = new Dictionary<string, SessionProperty>();
        internal NetworkRunner Host;
        public string Name { get; internal set; }
        public string Region { get; internal set; }
        public bool IsValid { get; internal set; }
        public bool IsOpen { get => _isOpen; set { _isOpen = value; NetworkRunner.NotifyLobbies(); } }
        public bool IsVisible { get => _isVisible; set { _isVisible = value; NetworkRunner.NotifyLobbies(); } }
        public int PlayerCount => Host != null ? Host.Players.Count : 0;
        public int MaxPlayers { get; internal set; }
        public IReadOnlyDictionary<string, SessionProperty> Properties => Props;
        internal void InitFlags(bool open, bool visible) { _isOpen = open; _isVisible = visible; }
        /// <summary>
        /// Merges the entries into the local dictionary, notifies local lobbies and always returns
        /// true. Fusion instead sends the properties to the Photon session.
        /// </summary>
        public bool UpdateCustomProperties(Dictionary<string, SessionProperty> properties)
        {
            foreach (var kv in properties) Props[kv.Key] = kv.Value;
            NetworkRunner.NotifyLobbies();
            return true;
        }
        public override string ToString() =>
            $"SessionInfo(Name={Name}, Region={Region}, IsOpen={IsOpen}, IsVisible={IsVisible}, Players={PlayerCount}/{MaxPlayers}, Properties={{{string.Join(", ", Props.Select(kv => kv.Key + "=" + kv.Value))}}})";
    }

    public sealed class LobbyInfo
    {
        public string Name { get; internal set; }
        public string Region { get; internal set; }
        public bool IsValid { get; internal set; }
    }

    public enum SessionLobby { Invalid, ClientServer, Shared, Custom }

    public class StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public Dictionary<string, SessionProperty> SessionProperties;
        public SceneRef? Scene;
        public int? PlayerCount;
        public bool? IsOpen;
        public bool? IsVisible;
        public bool DisableClientSessionCreation;
    }

    public class StartGameResult
    {
        public bool Ok => ShutdownReason == ShutdownReason.Ok;
        public ShutdownReason ShutdownReason { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public override string ToString() => Ok ? "Ok" : $"{ShutdownReason}: {ErrorMessage}";
    }

    public class NetworkProjectConfig
    {
        public enum PeerModes { Single, Multiple }
        /// <summary>
        /// A fresh in-memory config whose only simulation setting is a tick rate of 60, unlike
        /// Fusion, which loads the project's NetworkProjectConfig asset.
        /// </summary>
        public static NetworkProjectConfig Global { get; } = new NetworkProjectConfig();
        public PeerModes PeerMode = PeerModes.Single;
        public SimulationConfig Simulation = new SimulationConfig();
        public class SimulationConfig { public int TickRate = 60; }
    }
}

namespace Fusion.Sockets
{
    public struct NetAddress
    {
        /// <summary>
        /// Always prints the same fixed text because the struct holds no address, unlike Fusion's
        /// NetAddress, which carries and prints a real endpoint.
        /// </summary>
        public override string ToString() => "[NetAddress:local]";
    }

    public enum NetConnectFailedReason { Timeout = 1, ServerFull = 2, ServerRefused = 3 }
}

namespace Fusion.Photon.Realtime
{
    public class AppSettings
    {
        public string AppIdFusion;
        public string AppIdVoice;
        public string AppVersion;
        public string FixedRegion;
    }

    public class PhotonAppSettings
    {
        /// <summary>
        /// A new instance with unset app ids, unlike Fusion, where PhotonAppSettings is an asset
        /// loaded from the project's resources.
        /// </summary>
        public static PhotonAppSettings Instance { get; } = new PhotonAppSettings();
        public AppSettings AppSettings = new AppSettings { FixedRegion = "" };
    }
}

namespace Fusion.Addons.DynamicCulling
{
    internal static class DynamicCullingPlaceholder { }
}

namespace Fusion.Addons.Physics
{
    internal static class PhysicsAddonPlaceholder { }
}
