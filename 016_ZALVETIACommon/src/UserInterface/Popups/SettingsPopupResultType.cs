/*
 * Lists the results a settings popup can close with, with Close as the zero default.
 */
namespace ZALVETIA.Common.UserInterface.Popups
{
    public enum SettingsPopupResultType
    {
        Close,
        ConnectToFacebook,
        ConnectToOne,
        Logout
    }
}
