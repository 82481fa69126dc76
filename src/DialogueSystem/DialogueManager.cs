/*
 * Runs one conversation at a time through shared state: the current dialogue, interactable and
 * node. StartDialogue marks the local player as the one interacting and then enters the first
 * passing child of the start node, so the start node's own actions never run. Next runs the
 * current node's player actions and then advances. Entering a node runs its actor actions and
 * raises OnNodeChanged. Reaching a null node quits, which clears everything and raises
 * OnConversationEnded. Actions are turned into dialogue states by name through the state machine
 * and raised as requests on the event channel.
 */
using System;
using UnityEngine;

namespace DialogueSystem
{
    /// <summary>
    /// Runs one conversation at a time: starts at the dialogue's start node and, on each Next,
    /// moves to the first child whose condition holds. The conversation ends when no child is left.
    /// A node's actions request dialogue states by name: the actor's when the line is shown, the
    /// player's when the player moves on from it.
    /// </summary>
    public sealed class DialogueManager : SingletonScriptableObject
    {
        [SerializeField] private DialogueEventChannel dialogueEventChannel;
        [SerializeField] private DialogueStateMachine dialogueStateMachine;

        [NonSerialized] private Dialogue _currentDialogue;
        [NonSerialized] private DialogueInteractable _currentInteractable;

        public bool IsInDialogue => _currentDialogue;
        public DialogueNode CurrentNode { get; private set; }
        public DialogueInteractable CurrentInteractable => _currentInteractable;

        public event Action OnConversationStarted;
        public event Action OnConversationEnded;
        public event Action OnNodeChanged;

        /// <summary>
        /// Clears the conversation state each time the asset is enabled, so none carries over into
        /// a new session.
        /// </summary>
        private void OnEnable()
        {
            _currentDialogue = null;
            _currentInteractable = null;
            CurrentNode = null;
        }

        public void StartDialogue(DialogueInteractable interactable, Dialogue dialogue)
        {
            // A second conversation cannot start while one is running.
            if (IsInDialogue || !dialogue) return;

            _currentDialogue = dialogue;
            _currentInteractable = interactable;
            var runner = Mainframe.code ? Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner : null;
            if (interactable && runner)
                interactable.CurrentInteractingPlayerConnectionID = runner.LocalPlayer;

            OnConversationStarted?.Invoke();
            // If the start node is missing or no child passes, EnterNode gets null and quits at
            // once, so the started and ended events fire back to back.
            EnterNode(dialogue.RootNode ? NextNodeFrom(dialogue.RootNode) : null);
        }

        public void Next()
        {
            if (!IsInDialogue) return;
            RunActions(CurrentNode, true);
            // Checked again in case handling the actions ended the conversation.
            if (IsInDialogue)
                EnterNode(NextNodeFrom(CurrentNode));
        }

        public void QuitDialogue()
        {
            if (!IsInDialogue) return;

            if (_currentInteractable)
                _currentInteractable.CurrentInteractingPlayerConnectionID = null;
            _currentDialogue = null;
            _currentInteractable = null;
            CurrentNode = null;
            OnConversationEnded?.Invoke();
        }

        private void EnterNode(DialogueNode node)
        {
            if (!node)
            {
                QuitDialogue();
                return;
            }

            CurrentNode = node;
            RunActions(node, false);
            OnNodeChanged?.Invoke();
        }

        private DialogueNode NextNodeFrom(DialogueNode node)
        {
            if (!node) return null;
            var evaluator = Mainframe.code ? Mainframe.code.ConditionEvaluator : null;
            foreach (var childID in node.Children)
            {
                var child = _currentDialogue.GetNode(childID);
                if (!child) continue;
                // Children are tried in listed order and the first that passes wins. A child with
                // a non-empty condition is skipped when no evaluator is available.
                if (child.Condition == null || child.Condition.IsEmpty || (evaluator && evaluator.Evaluate(child.Condition)))
                    return child;
            }
            return null;
        }

        private void RunActions(DialogueNode node, bool playerActions)
        {
            if (node is not DialogueNodeBasic basic || !dialogueEventChannel) return;
            foreach (var action in basic.Actions)
            {
                // Only the actions for this phase run: player actions on Next, actor actions on
                // entering.
                if (action == null || action.isPlayerAction != playerActions) continue;
                var state = dialogueStateMachine ? dialogueStateMachine.GetState(action.actionName) : null;
                if (state)
                    dialogueEventChannel.RaiseDialogueStateRequest(state);
                else
                    Debug.LogWarning($"DialogueManager: no dialogue state named '{action.actionName}'");
            }
        }
    }
}
