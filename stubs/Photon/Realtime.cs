// Stand-in for Photon Realtime / Photon Chat / ExitGames.Client.Photon (Photon networking clients): plain objects that hold
// their values; nothing connects anywhere. Not the real library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Photon.Realtime
{
    public enum ClientState { PeerCreated, ConnectingToMasterServer, ConnectedToMasterServer, Joining, Joined, Leaving, Disconnecting, Disconnected }

    public enum DisconnectCause { None, ExceptionOnConnect, Exception, ServerTimeout, ClientTimeout, DisconnectByServerLogic, DisconnectByServerReasonUnknown, InvalidAuthentication, CustomAuthenticationFailed, AuthenticationTicketExpired, MaxCcuReached, InvalidRegion, OperationNotAllowedInCurrentState, DisconnectByClientLogic, DisconnectByOperationLimit, DisconnectByDisconnectMessage, ApplicationQuit }

    public class RegionHandler { }

    public class FriendInfo { }

    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
    }

    public class Room
    {
        internal readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();
        public string Name { get; internal set; }
        /// <summary>
        /// With findMaster, any id that is not held gives the first player in the dictionary,
        /// whereas Photon only swaps id 0 for the master client's number; after a join this room
        /// holds only actor 1.
        /// </summary>
        public Player GetPlayer(int id, bool findMaster = false) =>
            Players.TryGetValue(id, out var p) ? p : findMaster && Players.Count > 0 ? Players.Values.First() : null;
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    // Holds the client's values. JoinLocalRoom/Disconnect change the state in-process and raise the callbacks of the targets.
    public class LoadBalancingClient
    {
        readonly List<object> _targets = new List<object>();
        public string NickName { get; set; }
        public string UserId { get; set; } = Guid.NewGuid().ToString();
        public ClientState State { get; private set; } = ClientState.PeerCreated;
        public Room CurrentRoom { get; private set; }
        public bool IsConnected => State != ClientState.PeerCreated && State != ClientState.Disconnected;

        public void AddCallbackTarget(object target) { if (!_targets.Contains(target)) _targets.Add(target); }
        public void RemoveCallbackTarget(object target) => _targets.Remove(target);

        void Raise<T>(Action<T> call)
        {
            foreach (var t in _targets.ToArray())
                if (t is T c && !(t is UnityEngine.Object o && !o)) call(c);
        }

        /// <summary>
        /// This is not a Photon call: it stands in for connecting and joining, raises the connect,
        /// master and joined callbacks at once, and gives a room whose only player is this client
        /// as actor 1.
        /// </summary>
        internal void JoinLocalRoom(string roomName)
        {
            if (State == ClientState.Joined) return;
            State = ClientState.ConnectedToMasterServer;
            Raise<IConnectionCallbacks>(c => c.OnConnected());
            Raise<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            CurrentRoom = new Room { Name = roomName };
            CurrentRoom.Players[1] = new Player { ActorNumber = 1, NickName = NickName };
            State = ClientState.Joined;
            Raise<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
        }

        public void Disconnect()
        {
            if (!IsConnected) return;
            bool wasInRoom = State == ClientState.Joined;
            CurrentRoom = null;
            State = ClientState.Disconnected;
            if (wasInRoom) Raise<IMatchmakingCallbacks>(c => c.OnLeftRoom());
            Raise<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
        }
    }
}

namespace Photon.Chat
{
    public enum ChatState { Uninitialized, ConnectingToNameServer, ConnectedToNameServer, Authenticating, Authenticated, DisconnectingFromNameServer, ConnectingToFrontEnd, ConnectedToFrontEnd, DisconnectingFromFrontEnd, QueuedComingFromFrontEnd, Disconnecting, Disconnected, ConnectWithFallbackProtocol }

    public class ChatChannel
    {
        public ChatChannel(string name) { Name = name; }
        public string Name { get; }
        public readonly List<string> Senders = new List<string>();
        public readonly List<object> Messages = new List<object>();
        public void Add(string sender, object message)
        {
            Senders.Add(sender);
            Messages.Add(message);
        }
    }
}

namespace ExitGames.Client.Photon
{
    internal static class ExitGamesPlaceholder { }
}
