namespace ZALVETIA.Common.UI.Model.Challenges2
{
    /// <summary>
    /// How hard a daily quest is.
    /// </summary>
    public enum QuestDifficultyTypes
    {
        Easy,
        Medium,
        Hard
    }
}
