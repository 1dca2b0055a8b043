namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup
{
    /// <summary>
    /// What the album's chest popup closed with: the view its caller opens next.
    /// </summary>
    public class ChestCloseResult
    {
        public ChestCloseAction CloseAction { get; set; }
    }

    /// <summary>
    /// The view a button of the chest popup asks for on closing.
    /// </summary>
    public enum ChestCloseAction
    {
        OpenItemLocation,
        OpenAlbumPath,
        OpenAlbumStarConverter,
        OpenMiniGame
    }
}
