namespace ZALVETIA.Common.UI.UserInterface.Popups.InApp.Config
{
    /// <summary>
    /// The layout of an in-app popup for its number of calls to action (no member of it is read yet).
    /// </summary>
    public class InAppLayoutConfig
    {
    }
}
