using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace DialogueSystem
{
    /// <summary>
    /// A spoken line, by the actor or by the player, with the actions it triggers.
    /// </summary>
    public sealed class DialogueNodeBasic : DialogueNode
    {
        [SerializeField] private LocalizedString localizedText;
        [SerializeField] private bool isPlayerSpeaking;
        [SerializeField] private List<NodeAction> actions = new List<NodeAction>();

        public string LocalizedText => localizedText == null || localizedText.IsEmpty ? string.Empty : localizedText.GetLocalizedString();
        public bool IsPlayerSpeaking => isPlayerSpeaking;
        public IReadOnlyList<NodeAction> Actions => actions;
    }
}
