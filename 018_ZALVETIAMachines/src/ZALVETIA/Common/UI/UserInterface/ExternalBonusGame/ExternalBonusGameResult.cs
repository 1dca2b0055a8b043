namespace ZALVETIA.Common.UI.UserInterface.ExternalBonusGame
{
    /// <summary>How an external bonus game ended, as its main controller reads it (a forced exit cancels the slot's play).</summary>
    public enum ExternalBonusGameResult
    {
        Force_Exit
    }
}
