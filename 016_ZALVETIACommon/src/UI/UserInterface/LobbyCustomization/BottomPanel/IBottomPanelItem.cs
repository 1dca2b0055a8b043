namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization.BottomPanel
{
    /// <summary>
    /// An item of the lobby's bottom panel, which plays its intro and outro with the panel.
    /// </summary>
    public interface IBottomPanelItem
    {
        void Intro();

        void Outro();

        void Empty();
    }
}
