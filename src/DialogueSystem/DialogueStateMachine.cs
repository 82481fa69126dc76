/*
 * Tracks the current dialogue state. It listens for state requests on the event channel, makes
 * each request current and announces it back as a change. It subscribes on enable, and again
 * whenever a state is looked up. Listen removes the handler before adding it, so repeated calls
 * never leave more than one subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DialogueSystem
{
    /// <summary>
    /// Holds the current dialogue state. A state requested on the channel becomes current and is
    /// announced back on it, so scene listeners can react.
    /// </summary>
    public sealed class DialogueStateMachine : SingletonScriptableObject
    {
        [SerializeField] private DialogueEventChannel dialogueEventChannel;
        [SerializeField] private List<DialogueState> states = new List<DialogueState>();

        [NonSerialized] private DialogueState _currentState;

        public DialogueState CurrentState => _currentState;

        private void OnEnable()
        {
            _currentState = null;
            Listen();
        }

        private void OnDisable()
        {
            if (dialogueEventChannel)
                dialogueEventChannel.OnDialogueStateRequested -= ChangeState;
        }

        public DialogueState GetState(string stateName)
        {
            Listen();
            return states.Find(state => state && state.name == stateName);
        }

        private void Listen()
        {
            if (!dialogueEventChannel) return;
            // Removing the handler first keeps it to one subscription however often Listen runs.
            dialogueEventChannel.OnDialogueStateRequested -= ChangeState;
            dialogueEventChannel.OnDialogueStateRequested += ChangeState;
        }

        private void ChangeState(DialogueState state)
        {
            // The state is set before it is announced, so listeners reading CurrentState see the
            // new one.
            _currentState = state;
            dialogueEventChannel.RaiseDialogueStateChanged(state);
        }
    }
}
