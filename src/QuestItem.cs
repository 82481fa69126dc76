using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Marks an item prefab as a quest item. A player's storage that takes it in raises the obtain
/// event, and quest objectives match it by QuestItemID.
/// </summary>
[RequireComponent(typeof(Item))]
public sealed class QuestItem : MonoBehaviour
{
    [SerializeField] private string questItemID;

    public UnityEvent OnObtainQuestItem;

    public string QuestItemID => questItemID;

    public string DisplayName => GetComponent<Item>().DisplayName;
}
