/*
 * A scene component that, when interacted with, starts its assigned Dialogue through a
 * DialogueManager and passes itself as the source. It also exposes its actor's name.
 */
using Fusion;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.Serialization;

namespace DialogueSystem
{
    /// <summary>
    /// 可以与角色互动的 Component
    /// </summary>
    public sealed class DialogueInteractable : MonoBehaviour, IInteractable
    {
        [SerializeField] 
        [Tooltip("此角色的DialogueActor")]
        private DialogueActor actor;
        
        [SerializeField]
        [Tooltip("玩家和此角色对话时使用的Dialogue资源")]
        private Dialogue dialogue;
        
        [Header("Field Set Automatically")]
        [SerializeField]
        private DialogueManager dialogueManager;
        
        /// <summary>
        /// Falls back to a fixed placeholder text when no actor is assigned.
        /// </summary>
        public string ActorName => actor ? actor.ActorName : "Actor Not Set";
        
        #region Main Methods

        private void OnValidate()
        {
            
        }

        private void Awake()
        {
            OnValidate();
            // Each wake starts with no interacting player recorded.
            CurrentInteractingPlayerConnectionID = null;
        }

        #endregion
        
        #region Interact

        public void Interact()
        {
            // Starts only when a dialogue is assigned and the manager reports no dialogue in
            // progress; otherwise it only logs a warning.
            if (dialogue && !dialogueManager.IsInDialogue)
            {
                dialogueManager.StartDialogue(this, dialogue);
            }
            else
            {
                Debug.LogWarning("No dialogue to start in " + name + " or dialogue is already in progress");
            }
        }
        
        /// <summary>
        /// The setter is public, so other code stores a PlayerRef here; the value is null after
        /// Awake.
        /// </summary>
        public PlayerRef? CurrentInteractingPlayerConnectionID
        {
            get;
            set;
        }

        #endregion
    }
}
