namespace ZALVETIA.Common.UI.UserInterface.Contests.Panels
{
    /// <summary>
    /// A feature game's panel on the machine's left side.
    /// </summary>
    public interface ILeftSideGamePanelUiControl
    {
        /// <summary>
        /// The horizontal space the panel takes up.
        /// </summary>
        float Offset { get; }
    }
}
