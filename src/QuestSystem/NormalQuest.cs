/*
 * Plain quest asset, creatable from the asset menu, whose world position is a freely settable
 * stored value.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Events;

namespace QuestSystem
{
    [CreateAssetMenu(fileName = "NormalQuest", menuName = "ScriptableObject/QuestSystem/Quest/NormalQuest", order = 0)]
    public sealed class NormalQuest : Quest
    {
        public override Vector3? Position { get; set; }
    }
}
