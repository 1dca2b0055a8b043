/*
 * Implicit values: BackToLobby is 0, Close 1 and NotOpened 2, so the default reads as BackToLobby.
 */
namespace ZALVETIA.Common.UI.UserInterface.Popups.MinBet
{
    public enum MinBetPopupResult
    {
        BackToLobby,
        Close,
        NotOpened
    }
}
