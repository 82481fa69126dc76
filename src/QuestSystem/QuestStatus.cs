namespace QuestSystem
{
    /// <summary>
    /// Indicates the status of a quest.
    /// </summary>
    public enum QuestStatus
    {
        /// <summary>
        /// Zero is the default, so an unset status reads as NotGiven.
        /// </summary>
        NotGiven = 0,
        InProgress = 1,
        Completed = 2,
        Failed = 3
    }
}
