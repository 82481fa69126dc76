/*
 * Holds the session's received radio messages and keeps them in step over the network.
 * AddRadioMessageAndPropagate clones a message, stamps the current game day on it and adds it
 * locally, then broadcasts its name and day by RPC. Remote copies arrive through
 * AddSyncedRadioMessage, which rebuilds the clone from the RM name lookup. OnWorldSceneLoaded
 * hooks the hourly clock so scheduled messages fire, and OnRadioMessageAdded notifies listeners
 * after each add.
 */
using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public sealed class RadioSystem : SingletonScriptableObject
{
    [NonSerialized] private int _activeRadioStationCount;
    [NonSerialized] private List<RadioMessage> _radioMessages = new();

    [SerializeField] private TimeTriggeredRadioMessage[] timeTriggerRadioMessages;

    private void OnEnable()
    {
        // Subscribers and the station count are not serialized, so they are cleared whenever the
        // asset is enabled.
        OnRadioMessageAdded = null;
        _activeRadioStationCount = 0;
    }

    public int ActiveRadioStationCount
    {
        get => _activeRadioStationCount;
        // Clamped at zero: setting -1 leaves the count at 0, so extra decrements cannot make it
        // read as active.
        set => _activeRadioStationCount = Math.Max(0, value);
    }

    public List<RadioMessage> RadioMessages => _radioMessages;

    private void AddRadioMessageToList(RadioMessage radioMessage)
    {
        _radioMessages.Add(radioMessage);
        OnRadioMessageAdded?.Invoke();
    }

    public event Action OnRadioMessageAdded;

    public void AddRadioMessageAndPropagate(RadioMessage radioMessage)
    {
        // Nothing is received while no station is active, and a scheduled message skipped here is
        // not queued for later.
        if (ActiveRadioStationCount == 0) return;
        if (_radioMessages.Contains(radioMessage)) return;

        var clonedRadioMessage = radioMessage.Clone();

        clonedRadioMessage.ReceivedDay = EnviroSky.instance.GameTime.Days;

        AddRadioMessageToList(clonedRadioMessage);

        var radioMessageName = clonedRadioMessage.name;
        var receivedDay = clonedRadioMessage.ReceivedDay;

        // Only the name and day are sent, and receivers rebuild the message from their own RM
        // lookup.
        Mainframe.code.M_GlobalData.RPC_RadioSystemAddRadioMessageEvent(radioMessageName, receivedDay);
    }

    public void AddSyncedRadioMessage(string radioMessageName, int receivedDay)
    {
        if (!RM.code.RadioMessagesDict.TryGetValue(radioMessageName, out var radioMessage)) return;

        var clonedRadioMessage = radioMessage.Clone();
        clonedRadioMessage.ReceivedDay = receivedDay;

        if (_radioMessages.Contains(clonedRadioMessage)) return;

        AddRadioMessageToList(clonedRadioMessage);
    }

    private void OnHourPassed()
    {
        var day = EnviroSky.instance.GameTime.Days;
        var hour = EnviroSky.instance.GameTime.Hours;

        foreach (var timeTriggerRadioMessage in timeTriggerRadioMessages)
        {
            // An entry matches only its exact day and hour, so it can trigger in just one in-game
            // hour.
            if (timeTriggerRadioMessage.day != day || timeTriggerRadioMessage.hour != hour) continue;

            var timeTriggeredRadioMessage = timeTriggerRadioMessage.radioMessage;

            if (_radioMessages.Contains(timeTriggeredRadioMessage)) continue;

            AddRadioMessageAndPropagate(timeTriggeredRadioMessage);
        }
    }

    public void OnWorldSceneLoaded()
    {
        this.Log("RadioSystem OnWorldSceneLoaded");

        // Removing before adding keeps a single subscription if the world scene loads more than
        // once.
        EnviroSkyMgr.instance.OnHourPassed -= OnHourPassed;
        EnviroSkyMgr.instance.OnHourPassed += OnHourPassed;
    }
}

[Serializable]
public sealed class TimeTriggeredRadioMessage
{
    public int day;
    public int hour;

    public RadioMessage radioMessage;
}
