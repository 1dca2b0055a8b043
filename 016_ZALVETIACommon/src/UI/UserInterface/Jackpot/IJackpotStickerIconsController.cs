namespace ZALVETIA.Common.UI.UserInterface.Jackpot
{
    /// <summary>
    /// Puts the jackpot's stickers on the lobby's machine icons; the lobby screen may be given one
    /// as it starts.
    /// </summary>
    public interface IJackpotStickerIconsController
    {
    }
}
