// Stand-in for Photon Voice 2 (voice chat library, with its Fusion integration): components hold their values; no audio is
// captured or sent and nothing connects anywhere. Not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Voice
{
    public class VoiceLogger { }

    [Serializable]
    public struct DeviceInfo : IEquatable<DeviceInfo>
    {
        public int IDInt;
        public string Name;
        public DeviceInfo(int id, string name) { IDInt = id; Name = name; }
        public static DeviceInfo Default => new DeviceInfo(-128, "[Default]");
        public bool IsDefault => IDInt == -128;
        public bool Equals(DeviceInfo other) => IDInt == other.IDInt && Name == other.Name;
        public override bool Equals(object obj) => obj is DeviceInfo d && Equals(d);
        public override int GetHashCode() => HashCode.Combine(IDInt, Name);
        public override string ToString() => IsDefault ? "[Default]" : $"{Name} ({IDInt})";
    }

    public interface IDeviceEnumerator : IEnumerable<DeviceInfo>, IDisposable
    {
        void Refresh();
    }

    public static class Platform
    {
        // No audio devices exist in this process: the list is empty.
        public static IDeviceEnumerator CreateAudioInEnumerator(VoiceLogger logger) => new DeviceList();

        sealed class DeviceList : IDeviceEnumerator
        {
            readonly List<DeviceInfo> _devices = new List<DeviceInfo>();
            public void Refresh() => _devices.Clear();
            public IEnumerator<DeviceInfo> GetEnumerator() => _devices.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            public void Dispose() { }
        }
    }

    public class LevelMeter
    {
        public float CurrentPeakAmp { get; internal set; }
    }

    public class RemoteVoiceLink
    {
        public int PlayerId { get; set; }
    }
}

namespace Photon.Voice.Unity
{
    public class VoiceComponent : MonoBehaviour
    {
        public VoiceLogger Logger { get; } = new VoiceLogger();
        protected virtual void Awake() { }
    }

    public class Recorder : VoiceComponent
    {
        public enum MicType { Unity, Photon }
        public bool TransmitEnabled { get; set; }
        public MicType MicrophoneType { get; set; }
        public DeviceInfo MicrophoneDevice { get; set; }
        public LevelMeter LevelMeter { get; } = new LevelMeter();
        // No voice detection: while sending is on, the microphone is taken to be sending.
        public bool IsCurrentlyTransmitting => TransmitEnabled;
    }

    public class Speaker : VoiceComponent
    {
        public RemoteVoiceLink RemoteVoice { get; set; } = new RemoteVoiceLink();
        /// <summary>
        /// This is always false, whereas Photon's speaker reports true while it plays a remote
        /// voice.
        /// </summary>
        public bool IsPlaying => false;
        public event Action<Speaker> OnRemoteVoiceRemoveAction;
        /// <summary>
        /// This is not in Photon Voice: the host calls it to raise the removal event at once.
        /// </summary>
        public void HostRemoveRemoteVoice() => OnRemoteVoiceRemoveAction?.Invoke(this);
    }

    public class VoiceConnection : MonoBehaviour
    {
        [SerializeField] Recorder primaryRecorder;
        public LoadBalancingClient Client { get; } = new LoadBalancingClient();
        public ClientState ClientState => Client.State;
        public Recorder PrimaryRecorder { get => primaryRecorder; set => primaryRecorder = value; }
        public event Action<Speaker> SpeakerLinked;
        /// <summary>
        /// This is not in Photon Voice: the host calls it to raise SpeakerLinked at once, as though
        /// a remote voice got linked.
        /// </summary>
        public void HostLinkSpeaker(Speaker speaker) => SpeakerLinked?.Invoke(speaker);
    }

    public class UnityVoiceClient : VoiceConnection { }
}

namespace Photon.Voice.Fusion
{
    using Photon.Voice.Unity;

    // Sits on the NetworkRunner's object; joining puts the client in a local room named after the runner's session.
    // It follows the runner into each session by itself (once per session: a disconnect keeps it out).
    public class FusionVoiceClient : VoiceConnection
    {
        string _followedSession;

        void Update()
        {
            var runner = GetComponent<global::Fusion.NetworkRunner>();
            if (!runner || !runner.IsRunning || runner.SessionInfo.Name == _followedSession) return;
            _followedSession = runner.SessionInfo.Name;
            Client.JoinLocalRoom(_followedSession);
        }

        public bool VoiceConnectOrJoinRoom()
        {
            var runner = GetComponent<global::Fusion.NetworkRunner>();
            if (!runner || !runner.IsRunning) return false;
            Client.JoinLocalRoom(runner.SessionInfo.Name);
            return true;
        }
    }
}

namespace Photon.Voice.Unity.UtilityScripts
{
    public class MicAmplifier : MonoBehaviour
    {
        public float AmplificationFactor { get; set; } = 1f;
    }

    public static class MicrophonePermission
    {
        public static event Action<bool> MicrophonePermissionCallback;
        /// <summary>
        /// This is not in Photon Voice: the host calls it to give a permission answer to every
        /// subscriber.
        /// </summary>
        public static void HostSetPermission(bool granted) => MicrophonePermissionCallback?.Invoke(granted);
    }
}

namespace Photon.Voice.DataStructures
{
    internal static class DataStructuresPlaceholder { }
}
