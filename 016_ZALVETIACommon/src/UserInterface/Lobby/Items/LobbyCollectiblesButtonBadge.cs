namespace ZALVETIA.Common.UserInterface.Lobby.Items
{
    /// <summary>
    /// The badge that the lobby's collectibles button shows (SetBadge).
    /// </summary>
    public enum LobbyCollectiblesButtonBadge
    {
    }

    /// <summary>
    /// The background that the lobby's collectibles button shows (SetBackground).
    /// </summary>
    public enum LobbyCollectiblesButtonBackground
    {
    }
}
