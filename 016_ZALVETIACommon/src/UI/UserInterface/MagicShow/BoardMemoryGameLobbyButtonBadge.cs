/*
 * Board memory game badge states; Non is 0, the default.
 */
namespace ZALVETIA.Common.UI.UserInterface.MagicShow
{
	public enum BoardMemoryGameLobbyButtonBadge
	{
		Non,
		Ready,
		New,
		Error,
		Loading
	}
}
