namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    /// <summary>
    /// How the loyalty program's history popup was closed.
    /// </summary>
    public enum LoyaltyProgramHistoryPopupResult
    {
        None
    }
}
