/// <summary>
/// Four objective states, with NotGiven at 0 as the default.
/// </summary>
public enum QuestObjectiveStatus
{
	NotGiven,
	InProgress,
	Completed,
	Failed
}
