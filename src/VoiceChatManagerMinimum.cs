/*
 * Owns the Photon Voice recorder and voice client, and registers itself for the client's
 * connection and matchmaking callbacks while enabled. Each frame it sets whether the recorder
 * transmits from the push-to-talk setting and key. The voice connection is dropped on destroy, on
 * application quit and in OnLogoutFromSceneWorld. Room failures and unexpected disconnects are
 * logged as errors, and the other callbacks do nothing.
 */
using System.Collections.Generic;
using Photon.Voice.Unity;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class VoiceChatManagerMinimum : MonoBehaviour, IConnectionCallbacks,
    IMatchmakingCallbacks
{
    [SerializeField] private Recorder recorder;
    [SerializeField] private UnityVoiceClient voiceConnection;
    [SerializeField] private bool publishUserId;

    public Recorder Recorder => recorder;
    public UnityVoiceClient VoiceConnection => voiceConnection;
    /// <summary>
    /// Reads the live state of the underlying client.
    /// </summary>
    public bool IsConnected => voiceConnection.Client.IsConnected;

    [System.NonSerialized] public bool ClientVoiceChatRegionUpdated;

    private void OnEnable()
    {
        ClientVoiceChatRegionUpdated = false;

        // Voice
        voiceConnection.Client.AddCallbackTarget(this);
        // Transmission is switched on here, but Update overrides it every frame from the
        // push-to-talk setting.
        recorder.TransmitEnabled = true;
    }

    private void Start()
    {
    }

    // ReSharper disable Unity.PerformanceAnalysis
    private void OnWorldSceneLoadDone()
    {
    }

    // ReSharper disable Unity.PerformanceAnalysis
    private void OnLogoutFromSceneWorld()
    {
        DisconnectNow();
    }

    // ReSharper disable Unity.PerformanceAnalysis
    private void OnDisable()
    {
        // Voice
        voiceConnection.Client.RemoveCallbackTarget(this);
        // With callbacks removed, stopping transmission leaves the component silent until it is
        // re-enabled.
        recorder.TransmitEnabled = false;
    }

    // ReSharper disable Unity.PerformanceAnalysis
    private void OnDestroy()
    {
        // Both OnDestroy and OnApplicationQuit call DisconnectNow, so at exit it can run twice.
        DisconnectNow();
    }

    // ReSharper disable Unity.PerformanceAnalysis
    private void OnApplicationQuit()
    {
        DisconnectNow();
    }

    private void Update()
    {
        CalculatePushToTalk();
    }

    private void CalculatePushToTalk()
    {
        if (!Mainframe.code.SettingManager.EnableVoiceChatPushToTalk)
        {
            recorder.TransmitEnabled = true;
            return;
        }

        // Transmits only while the key is held. Turning the setting off restores always-on
        // transmission.
        recorder.TransmitEnabled = InputManager.Instance.VoiceChatPushToTalkHold;
    }

    // ReSharper disable Unity.PerformanceAnalysis
    public void ConnectNow()
    {
    }

    // ReSharper disable Unity.PerformanceAnalysis
    public void DisconnectNow()
    {
        // Requests a disconnect on the voice client; the DisconnectCause it reports is handled in
        // OnDisconnected.
        voiceConnection.Client.Disconnect();
    }

    // ReSharper disable Unity.PerformanceAnalysis
    public void OnCreatedRoom()
    {
    }

    // ReSharper disable Unity.PerformanceAnalysis
    public void OnCreateRoomFailed(short returnCode, string message)
    {
        // Room creation and join failures are only logged; nothing here retries.
        Debug.LogErrorFormat("OnCreateRoomFailed errorCode={0} errorMessage={1}", returnCode, message);
    }

    public void OnFriendListUpdate(List<FriendInfo> friendList)
    {
    }


    public void OnJoinedRoom()
    {
    }

    public void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.LogErrorFormat("OnJoinRandomFailed errorCode={0} errorMessage={1}", returnCode, message);
    }

    public void OnJoinRoomFailed(short returnCode, string message)
    {
        // The world identifier is logged as the room name.
        Debug.LogErrorFormat("OnJoinRoomFailed roomName={0} errorCode={1} errorMessage={2}",
            Mainframe.code.WorldManager.WorldIdentifier, returnCode, message);
    }

    // ReSharper disable Unity.PerformanceAnalysis
    public void OnLeftRoom()
    {
    }


    public void OnConnected()
    {
    }

    // ReSharper disable Unity.PerformanceAnalysis
    public void OnConnectedToMaster()
    {
    }

    public void OnDisconnected(DisconnectCause cause)
    {
        // None, client-initiated disconnects and application quit are expected and not logged; any
        // other cause is logged as an error.
        switch (cause)
        {
            case DisconnectCause.None:
            case DisconnectCause.DisconnectByClientLogic:
            case DisconnectCause.ApplicationQuit:
                break;
            default:
                Debug.LogErrorFormat("OnDisconnected cause={0}", cause);
                break;
        }
    }

    public void OnRegionListReceived(RegionHandler regionHandler)
    {
    }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
    }

    public void OnCustomAuthenticationFailed(string debugMessage)
    {
    }
}
