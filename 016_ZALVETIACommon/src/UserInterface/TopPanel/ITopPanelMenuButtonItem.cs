namespace ZALVETIA.Common.UserInterface.TopPanel
{
    /// <summary>
    /// A button of the top panel's menu.
    /// </summary>
    public interface ITopPanelMenuButtonItem
    {
    }
}
