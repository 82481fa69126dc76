/*
 * Shows and hides the dialogue panel through the manager's events. It fills the speaker name and
 * line whenever the node changes. Handlers are added in Awake and removed in OnDestroy, and the
 * panel starts hidden.
 */
using TMPro;
using UnityEngine;

namespace DialogueSystem
{
    /// <summary>
    /// The conversation panel: shown while a dialogue runs, with the speaker's name and line.
    /// </summary>
    public sealed class UIDialogue : MonoBehaviour
    {
        [SerializeField] private DialogueManager dialogueManager;
        [SerializeField] private GameObject panel;
        [SerializeField] private TextMeshProUGUI tmpSpeakerName;
        [SerializeField] private TextMeshProUGUI tmpLine;

        public bool IsActive => panel.activeSelf;

        private void Awake()
        {
            dialogueManager.OnConversationStarted += Show;
            dialogueManager.OnConversationEnded += Hide;
            dialogueManager.OnNodeChanged += Refresh;
            panel.SetActive(false);
        }

        private void OnDestroy()
        {
            dialogueManager.OnConversationStarted -= Show;
            dialogueManager.OnConversationEnded -= Hide;
            dialogueManager.OnNodeChanged -= Refresh;
        }

        private void Show()
        {
            panel.SetActive(true);
            // At start the manager has not entered a node yet, so this returns early; the text
            // arrives with the following OnNodeChanged.
            Refresh();
        }

        private void Hide()
        {
            panel.SetActive(false);
        }

        private void Refresh()
        {
            // Nodes that are not spoken lines leave the previous text shown.
            if (dialogueManager.CurrentNode is not DialogueNodeBasic node) return;

            // The player's name is shown when the player speaks, or when there is no interactable
            // to name the actor.
            tmpSpeakerName.text = node.IsPlayerSpeaking || !dialogueManager.CurrentInteractable
                ? Global.code.Player.CharacterName
                : dialogueManager.CurrentInteractable.ActorName;
            tmpLine.text = node.LocalizedText;
        }
    }
}
