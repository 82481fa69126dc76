/*
 * Component holding a clue's ID, a show flag and a clue prefab.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace QuestSystem
{
    public sealed class QuestClue : MonoBehaviour
    {
        public string id;
        public bool isShouldBeShown;
        public GameObject pfQuestClue;
    }
}
