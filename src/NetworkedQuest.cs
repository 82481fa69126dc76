using Fusion;

/// <summary>
/// A quest in progress as the network holds it: the quest's ID, 17 words.
/// </summary>
[NetworkStructWeaved(17)]
public struct NetworkedQuest : INetworkStruct
{
    [Networked]
    public NetworkString<_16> ID { get; set; }
}
