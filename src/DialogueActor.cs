/*
 * Asset type whose ActorName always returns an empty string; it stores no data.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DialogueActor", menuName = "ScriptableObject/DialogueSystem/DialogueActor", order = 1)]
public sealed class DialogueActor : ScriptableObject
{
    public string ActorName => string.Empty;
}
