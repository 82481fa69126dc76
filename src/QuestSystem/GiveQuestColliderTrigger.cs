/*
 * Empty MonoBehaviour component that declares no fields or methods.
 */
using UnityEngine;
using DialogueSystem;

namespace QuestSystem
{
    public sealed class GiveQuestColliderTrigger : MonoBehaviour
    {
    }
}
