namespace ZALVETIA.Common.Utils
{
    /// <summary>
    /// The texts of the dialog that asks whether to leave the game.
    /// </summary>
    public static class ApplicationExitHelper
    {
        public const string TitleText = "Exit";
        public const string MessageText = "Do you want to leave the game?";
        public const string YesText = "Yes";
        public const string NoText = "No";
    }
}
