/*
 * An empty asset type; the listener matches its instances by identity.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DialogueState", menuName = "ScriptableObject/DialogueSystem/DialogueState", order = 2)]
public class DialogueState : ScriptableObject
{
}
