/*
 * Manages Photon voice chat on top of a Fusion session: it finds the FusionVoiceClient on the
 * network runner, keeps the microphone selection UI pointed at that client's primary recorder, and
 * decides each frame whether the recorder transmits. Registration for Photon connection and
 * matchmaking callbacks happens in OnEnable and is undone in OnDisable; the callbacks themselves
 * mostly log. Any access to the FusionVoiceClient property may reassign the UI recorder, which in
 * turn reapplies the stored microphone choice.
 */
using Photon.Realtime;
using Photon.Voice.Fusion;
using Photon.Voice.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using ExitGames.Client.Photon;

public sealed class VoiceChatManager : MonoBehaviour, IConnectionCallbacks, IMatchmakingCallbacks
{
    private FusionVoiceClient _fusionVoiceClient;
    
    public void OnWorldSceneLoaded()
    {
        BrideBexLogger.Log(this, "VoiceChatManager: OnWorldSceneLoaded");
        // Giving the UI the primary recorder applies the stored microphone type and device to it.
        Mainframe.code.uiSettings.UIMicrophoneSelection.Recorder = FusionVoiceClient.PrimaryRecorder;
    }
    
    public FusionVoiceClient FusionVoiceClient
    {
        get
        {
            // Once found, the client is cached, and each access re-syncs the UI if the primary
            // recorder has changed, which reapplies the stored microphone choice to the new
            // recorder.
            if (_fusionVoiceClient)
            {
                if (Mainframe.code.uiSettings.UIMicrophoneSelection.Recorder != _fusionVoiceClient.PrimaryRecorder)
                {
                    Mainframe.code.uiSettings.UIMicrophoneSelection.Recorder = _fusionVoiceClient.PrimaryRecorder;
                }
                return _fusionVoiceClient;
            }

            if (!Mainframe.code)
                return null;
            
            // Without a runner nothing is cached, so the lookup is retried on the next access.
            if (!Mainframe.code || !Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner)
            {
                return _fusionVoiceClient;
            }
            // The voice client is looked up as a component on the same object as the network
            // runner.
            _fusionVoiceClient = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.GetComponent<FusionVoiceClient>();
            return _fusionVoiceClient;
        }
    }
    
    public void ConnectNow()
    {
        FusionVoiceClient.VoiceConnectOrJoinRoom();
    }
    
    public void DisconnectNow()
    {
        FusionVoiceClient.Client.Disconnect();
    }
    private void OnEnable()
    {
        // Only a client already available at enable time is registered here; it then transmits
        // until CalculatePushToTalk decides otherwise on the next frame.
        BrideBexLogger.Log(this, $"OnEnable, FusionVoiceClient:{FusionVoiceClient}");
        if (FusionVoiceClient)
        {
            FusionVoiceClient.Client.AddCallbackTarget(this);
            FusionVoiceClient.PrimaryRecorder.TransmitEnabled = true;
        }
    }

    private void OnDisable()
    {
        // Mirrors OnEnable so the client stops calling back into this disabled component and stops
        // sending.
        if (FusionVoiceClient)
        {
            FusionVoiceClient.Client.RemoveCallbackTarget(this);
            FusionVoiceClient.PrimaryRecorder.TransmitEnabled = false;
        }
    }

    private void Update()
    {
        CalculatePushToTalk();
    }

    private void CalculatePushToTalk()
    {
        // Order matters: voice chat off wins over everything, then push-to-talk off means constant
        // sending; with both settings on, transmission follows the hold input, so a false hold
        // value means nothing is sent.
        if (!FusionVoiceClient)
        {
            return;
        }

        if (!FusionVoiceClient.PrimaryRecorder)
        {
            return;
        }

        // don't do anything if Voice Chat is not enabled
        if (!Mainframe.code.SettingManager.EnableVoiceChat)
        {
            FusionVoiceClient.PrimaryRecorder.TransmitEnabled = false;
            return;
        }
        
        // if voice chat push to talk is not enabled, then always transmit
        if (!Mainframe.code.SettingManager.EnableVoiceChatPushToTalk)
        {
            FusionVoiceClient.PrimaryRecorder.TransmitEnabled = true;
            return;
        }
        
        FusionVoiceClient.PrimaryRecorder.TransmitEnabled = InputManager.Instance.VoiceChatPushToTalkHold;
    }

#region Photon.Realtime.IConnectionCallbacks

    public void OnConnected()
    {
        BrideBexLogger.Log(this, "OnConnected");
        if (!FusionVoiceClient)
        {
            return;
        }
        // The voice nickname is taken from the player's character name on each connection.
        FusionVoiceClient.Client.NickName = Global.code.Player.CharacterName;
        BrideBexLogger.LogSuccess(this, "<color=red>VoiceChatManager OnConnectedToMaster</color>: " +
                                        $"NickName {FusionVoiceClient.Client?.NickName}, " +
                                        $"UserId {FusionVoiceClient.Client?.UserId}, " +
                                        $"RoomName {FusionVoiceClient.Client?.CurrentRoom?.Name}");
    }

    public void OnConnectedToMaster()
    {
        BrideBexLogger.Log(this, "OnConnectedToMaster");
    }

    /// <summary>
    /// Empty members are required by the callback interfaces.
    /// </summary>
    public void OnDisconnected(DisconnectCause cause) { }

    public void OnRegionListReceived(RegionHandler regionHandler) { }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data) { }

    public void OnCustomAuthenticationFailed(string debugMessage) { }

#endregion

#region Photon.Realtime.IMatchmakingCallbacks

    public void OnFriendListUpdate(List<FriendInfo> friendList)
    {
        BrideBexLogger.Log(this, "OnFriendListUpdate");
    }

    public void OnCreatedRoom()
    {
        BrideBexLogger.Log(this, "OnCreatedRoom");
    }

    public void OnCreateRoomFailed(short returnCode, string message)
    {
        BrideBexLogger.LogError(this, $"OnCreateRoomFailed errorCode={returnCode} errorMessage={message}");
    }

    public void OnJoinedRoom()
    {
        BrideBexLogger.Log(this, "OnJoinedRoom");
        BrideBexLogger.LogSuccess(this, "<color=red>OnJoinedRoom</color>: " +
                                        $"NickName {FusionVoiceClient.Client?.NickName}, " +
                                        $"UserId {FusionVoiceClient.Client?.UserId}, " +
                                        $"RoomName {FusionVoiceClient.Client?.CurrentRoom?.Name}");
    }

    public void OnJoinRoomFailed(short returnCode, string message)
    {
        // The room name comes from the Fusion session when a runner exists; otherwise it stays
        // empty in the log.
        string roomName = string.Empty;
        if (Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner)
        {
            roomName = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.SessionInfo.Name;
        }
        BrideBexLogger.LogError(this, $"OnJoinRoomFailed roomName={roomName} errorCode={returnCode} errorMessage={message}");
    }

    public void OnJoinRandomFailed(short returnCode, string message)
    {
        BrideBexLogger.LogError(this, $"OnJoinRandomFailed errorCode={returnCode} errorMessage={message}");
    }

    public void OnLeftRoom()
    {
        BrideBexLogger.Log(this, "OnLeftRoom");
    }

#endregion
}
