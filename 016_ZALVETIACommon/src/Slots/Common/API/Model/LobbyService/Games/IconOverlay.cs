namespace Slots.Common.API.Model.LobbyService.Games
{
    /// <summary>
    /// The overlays a machine's lobby icon can show.
    /// </summary>
    public enum IconOverlay
    {
        New,
        Featured,
        Elite,
        Maintenance,
        PayToUnlock,
        Comingsoon,
        DownloadIcon,
        Challenge,
        Puzzle
    }

    /// <summary>
    /// Where in the lobby a machine's icon stands, by the numbers the lobby gives its places.
    /// </summary>
    public enum GameIconLocation
    {
    }
}
