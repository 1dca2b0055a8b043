namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization.TopPanel
{
    /// <summary>
    /// The vault's widget on the lobby's top panel.
    /// </summary>
    public interface IVault2TopPanelWidget
    {
    }
}
