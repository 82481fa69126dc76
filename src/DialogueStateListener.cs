/*
 * Maps DialogueState changes from a shared channel to UnityEvents configured in the inspector. It
 * subscribes in Awake and unsubscribes in OnDestroy, so the channel keeps no handler for a
 * destroyed object.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

public class DialogueStateListener : MonoBehaviour
{
    [SerializeField] private DialogueEventChannel channel;
    [SerializeField] private DialogueStateListenerEntry[] entries;

    private void Awake()
    {
        channel.OnDialogueStateChanged += OnDialogueStateChanged;
    }

    private void OnDestroy()
    {
        channel.OnDialogueStateChanged -= OnDialogueStateChanged;
    }

    private void OnDialogueStateChanged(DialogueState state)
    {
        // Only the first entry whose state matches is used; later entries for the same state never
        // fire.
        var entry = entries.FirstOrDefault(e => e.state == state);
        // No match gives null, so nothing is invoked.
        entry?.unityEvent.Invoke();
    }
}

[System.Serializable]
public class DialogueStateListenerEntry
{
    public DialogueState state;
    public UnityEvent unityEvent;
}
