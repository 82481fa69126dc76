using System;
using System.Collections.Generic;
using QuestSystem;

/// <summary>
/// The saved form of a quest: its ID, its status and the status of each objective in order.
/// </summary>
[Serializable]
public sealed class QuestInfo
{
    public string ID;
    public QuestStatus Status;
    public List<QuestObjectiveStatus> ObjectiveStatuses = new List<QuestObjectiveStatus>();
}
