namespace ZALVETIA.Common.UI.Model.Challenges2
{
    /// <summary>
    /// Where a daily quest stands.
    /// </summary>
    public enum QuestStatusTypes
    {
        None,
        Open,
        Active,
        InProgress,
        Done,
        Claim,
        Collected,
        Closed
    }
}
