/*
 * Notifies this asset's subscribers of an obtained QuestItem first, then invokes that quest item's
 * own OnObtainQuestItem callback if one is set.
 */
using System;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "ObtainQuestItemEventChannel", menuName = "ScriptableObject/EventChannel/ObtainQuestItemEventChannel", order = 4)]
public sealed class ObtainQuestItemEventChannel : ScriptableObject, IEventChannel<QuestItem>
{
    public event Action<QuestItem> OnObtainQuestItem;

    public void Raise(QuestItem questItem)
    {
        OnObtainQuestItem?.Invoke(questItem);
        questItem.OnObtainQuestItem?.Invoke();
    }
}
