/*
 * Defines radio messages as ScriptableObject assets with a sender, a text and an event for
 * reading, plus a received day and read flag that Unity does not serialize but ES3 can. Two
 * messages are equal when they share asset name, sender and text, and the hash combines the same
 * three values so equal messages match as dictionary or set keys. RadioMessageInfo is a plain
 * record of a message's name, day and read flag, built either from a message or from raw values.
 */
using UnityEngine;
using Fusion;
using UnityEngine.Events;


[CreateAssetMenu(fileName = "RadioMessage", menuName = "ScriptableObject/Buildings/Radio/RadioMessage", order = 0)]
public sealed class RadioMessage : ScriptableObject, System.IEquatable<RadioMessage>
{
    [SerializeField] public string senderName;
    [SerializeField][TextArea(5, 10)] public string message;
    [SerializeField] public UnityEvent onReadEvent;
    [System.NonSerialized] [ES3Serializable] public int ReceivedDay;
    [System.NonSerialized] [ES3Serializable] public bool IsRead;

    public bool Equals(RadioMessage other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return name == other.name
               && senderName == other.senderName
               && message == other.message;
    }

    public override bool Equals(object obj)
    {
        // Null and objects that are not RadioMessage are never equal.
        return ReferenceEquals(this, obj) || obj is RadioMessage other && Equals(other);
    }

    public override int GetHashCode()
    {
        // The hash uses the same fields as Equals.
        return System.HashCode.Combine(name, senderName, message);
    }
}

public sealed class RadioMessageInfo
{
    public string RadioMessageName;
    public int ReceivedDay;
    public bool IsRead;

    public RadioMessageInfo()
    {

    }

    public RadioMessageInfo(RadioMessage radioMessage)
    {
        RadioMessageName = radioMessage.name;
        ReceivedDay = radioMessage.ReceivedDay;
        IsRead = radioMessage.IsRead;
    }

    public RadioMessageInfo(string radioMessageName, int receivedDay, bool isRead) : this()
    {
        RadioMessageName = radioMessageName;
        ReceivedDay = receivedDay;
        IsRead = isRead;
    }
}
