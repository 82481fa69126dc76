// Stand-in for Steamworks.NET (Steam client API) and SteamManager: plain, no network; holds what a test gives it. Not the real library.
using System;
using System.Collections.Generic;

public static class SteamManager
{
    static SteamManager() { UnityEngine.EngineHost.Resetting += () => Initialized = false; }
    /// <summary>
    /// This holds whatever the host sets, whereas Steamworks.NET's SteamManager reports whether
    /// SteamAPI.Init succeeded.
    /// </summary>
    public static bool Initialized { get; set; }
}

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public bool Equals(CSteamID o) => m_SteamID == o.m_SteamID;
        public override bool Equals(object o) => o is CSteamID c && Equals(c);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
        public override string ToString() => m_SteamID.ToString();
    }

    [Flags]
    public enum EFriendFlags { k_EFriendFlagNone = 0, k_EFriendFlagImmediate = 4, k_EFriendFlagAll = 0xFFFF }

    public enum EPersonaState
    {
        k_EPersonaStateOffline, k_EPersonaStateOnline, k_EPersonaStateBusy, k_EPersonaStateAway, k_EPersonaStateSnooze,
        k_EPersonaStateLookingToTrade, k_EPersonaStateLookingToPlay, k_EPersonaStateInvisible, k_EPersonaStateMax
    }

    public struct AvatarImageLoaded_t { public CSteamID m_steamID; public int m_iImage; public int m_iWide; public int m_iTall; }

    public struct GameRichPresenceJoinRequested_t
    {
        public CSteamID m_steamIDFriend;
        public string m_rgchConnect;
        public override string ToString() => $"GameRichPresenceJoinRequested {m_steamIDFriend} {m_rgchConnect}";
    }

    // A friend as the stand-in keeps it (tests fill SteamFriends.Friends).
    public class SteamFriend
    {
        public CSteamID Id;
        public string Name = "";
        public EPersonaState State;
        public int MediumAvatar;
    }

    public static class SteamFriends
    {
        public static readonly List<SteamFriend> Friends = new();
        public static readonly List<(CSteamID friend, string connect)> SentInvites = new();

        static SteamFriends()
        {
            UnityEngine.EngineHost.Resetting += () => { Friends.Clear(); SentInvites.Clear(); };
        }

        static SteamFriend Find(CSteamID id) => Friends.Find(f => f.Id == id);
        /// <summary>
        /// The flags are ignored here and in GetFriendByIndex, so every listed friend counts,
        /// whereas Steam keeps only friends that match the flags.
        /// </summary>
        public static int GetFriendCount(EFriendFlags flags) => Friends.Count;
        public static CSteamID GetFriendByIndex(int i, EFriendFlags flags) => i >= 0 && i < Friends.Count ? Friends[i].Id : default;
        public static string GetFriendPersonaName(CSteamID id) => Find(id)?.Name ?? "[unknown]";
        public static EPersonaState GetFriendPersonaState(CSteamID id) => Find(id)?.State ?? EPersonaState.k_EPersonaStateOffline;
        public static int GetMediumFriendAvatar(CSteamID id) => Find(id)?.MediumAvatar ?? 0;
        /// <summary>
        /// Every call is recorded, even for someone not in Friends; the result only tells whether
        /// the id is a listed friend.
        /// </summary>
        public static bool InviteUserToGame(CSteamID id, string connect)
        {
            SentInvites.Add((id, connect));
            return Find(id) != null;
        }
    }

    public static class SteamUser
    {
        public static CSteamID SteamID;
        static SteamUser() { UnityEngine.EngineHost.Resetting += () => SteamID = default; }
        public static CSteamID GetSteamID() => SteamID;
    }

    public static class SteamUtils
    {
        // handle -> (width, height, RGBA bytes)
        public static readonly Dictionary<int, (uint w, uint h, byte[] rgba)> Images = new();
        static SteamUtils() { UnityEngine.EngineHost.Resetting += () => Images.Clear(); }

        public static bool GetImageSize(int handle, out uint width, out uint height)
        {
            var ok = Images.TryGetValue(handle, out var img);
            width = ok ? img.w : 0; height = ok ? img.h : 0;
            return ok;
        }

        public static bool GetImageRGBA(int handle, byte[] dest, int destSize)
        {
            if (!Images.TryGetValue(handle, out var img) || dest == null || destSize < img.rgba.Length) return false;
            Array.Copy(img.rgba, dest, img.rgba.Length);
            return true;
        }
    }

    public class Callback<T>
    {
        static readonly List<Callback<T>> live = new();
        readonly Action<T> handler;
        Callback(Action<T> h) { handler = h; }
        static Callback() { UnityEngine.EngineHost.Resetting += () => live.Clear(); }

        /// <summary>
        /// Handlers stay live until EngineHost resets, with no Unregister or Dispose, and they run
        /// only through Raise, not SteamAPI.RunCallbacks.
        /// </summary>
        public static Callback<T> Create(Action<T> handler)
        {
            var c = new Callback<T>(handler);
            live.Add(c);
            return c;
        }

        // Host/test side: deliver a Steam callback to every created handler.
        public static void Raise(T value)
        {
            foreach (var c in live.ToArray()) c.handler(value);
        }
    }
}
