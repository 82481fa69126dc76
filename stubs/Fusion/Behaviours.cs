// Stand-in for Photon Fusion 1.x (networking library): NetworkObject and the behaviours on it. Not the real library.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fusion
{
    public abstract class SimulationBehaviour : MonoBehaviour
    {
        [NonSerialized] NetworkRunner _runner;
        [NonSerialized] NetworkRunner _rpcRunner;
        public NetworkRunner Runner { get => _rpcRunner ?? _runner; internal set => _runner = value; }
        public T GetBehaviour<T>() where T : Component => GetComponent<T>();

        // What the weaver (stubs/FusionWeaver) makes of a call to an RPC aimed at a player ([RpcTarget]): it runs on that
        // player's runner, which is this one for its own player, or a client runner of this session in the same process.
        public static void InvokeTargetedRpc(SimulationBehaviour behaviour, PlayerRef target, Action rpc)
        {
            var client = behaviour.Runner != null ? behaviour.Runner.ClientOf(target) : null;
            behaviour._rpcRunner = client;
            try { rpc(); }
            finally { behaviour._rpcRunner = null; }
        }
        public virtual void FixedUpdateNetwork() { }
    }

    public abstract class NetworkBehaviour : SimulationBehaviour
    {
        [field: NonSerialized] public NetworkObject Object { get; internal set; }
        public bool HasStateAuthority => Object != null && Object.HasStateAuthority;
        public bool HasInputAuthority => Object != null && Object.HasInputAuthority;
        public PlayerRef StateAuthority => Object != null ? Object.StateAuthority : PlayerRef.None;
        public PlayerRef InputAuthority => Object != null ? Object.InputAuthority : PlayerRef.None;
        public NetworkId Id => Object != null ? Object.Id : default;
        public virtual void Spawned() { }
        public virtual void Despawned(NetworkRunner runner, bool hasState) { }

        // Input that the input authority's OnInput set for the current tick.
        public bool GetInput<T>(out T input) where T : struct, INetworkInput
        {
            if (Runner != null && Object != null && Runner.TryGetInput(Object.InputAuthority, out var v) && v is T t)
            {
                input = t;
                return true;
            }
            input = default;
            return false;
        }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        static readonly Dictionary<NetworkObjectGuid, NetworkObject> s_prefabs = new Dictionary<NetworkObjectGuid, NetworkObject>();
        [SerializeField] NetworkObjectGuid _guid;

        // Runtime state, not copied by Instantiate.
        [field: NonSerialized] public NetworkRunner Runner { get; internal set; }
        [field: NonSerialized] public NetworkId Id { get; internal set; }
        [field: NonSerialized] public PlayerRef InputAuthority { get; internal set; }
        [field: NonSerialized] public bool IsSceneObject { get; internal set; }
        [NonSerialized] internal bool m_despawned;
        [NonSerialized] internal NetworkBehaviour[] NetworkedBehaviours = Array.Empty<NetworkBehaviour>();
        public bool IsValid => Runner != null && Id.IsValid && !m_despawned;

        public bool HasStateAuthority => IsValid && Runner.IsServer;
        public bool HasInputAuthority => IsValid && InputAuthority.IsValid && InputAuthority == Runner.LocalPlayer;
        public PlayerRef StateAuthority => IsValid && Runner.IsServer ? Runner.LocalPlayer : PlayerRef.None;

        // The prefab id. A prefab gets one the first time it is asked, and is then spawnable by it.
        public NetworkObjectGuid NetworkGuid
        {
            get
            {
                if (!_guid.IsValid)
                {
                    _guid = new NetworkObjectGuid(Guid.NewGuid());
                    s_prefabs[_guid] = this;
                }
                return _guid;
            }
            internal set => _guid = value;
        }

        internal static NetworkObject FindPrefab(NetworkObjectGuid guid) =>
            s_prefabs.TryGetValue(guid, out var p) && p ? p : null;

        internal static void ClearPrefabs() => s_prefabs.Clear();

        public T GetBehaviour<T>() where T : Component => GetComponent<T>();

        public void AssignInputAuthority(PlayerRef player) => InputAuthority = player;
        public void RemoveInputAuthority() => InputAuthority = PlayerRef.None;
        // Host/server mode: the server already holds state authority; nothing to request.
        public void RequestStateAuthority() { }
    }

    public class NetworkTransform : NetworkBehaviour
    {
        public InterpolationDataSources InterpolationDataSource { get; set; }
    }

    public class NetworkPositionRotation : NetworkTransform { }

    public abstract class NetworkAreaOfInterestBehaviour : NetworkBehaviour
    {
        public abstract int PositionWordOffset { get; }
    }
}
