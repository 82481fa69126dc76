using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's list of quest items.
/// </summary>
public sealed class QuestItemManager : MonoBehaviour
{
    [SerializeField] private List<QuestItem> questItems = new List<QuestItem>();

    public IReadOnlyList<QuestItem> QuestItems => questItems;
}
