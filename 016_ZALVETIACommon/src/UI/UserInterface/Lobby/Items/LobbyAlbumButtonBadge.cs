/*
 * Lobby album badge states; None is 0, the default value.
 */
namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items
{
    public enum LobbyAlbumButtonBadge
    {
        None,
        Loading,
        Maintenance,
        Ready,
        New,
        Locked
    }
}
