/*
 * Declares a holder that accepts a chest icon and a badge icon control.
 */
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base.Board
{
	public interface ICollectibleLayoutHolder
	{
		void AttachChestIcon(UiControl chestIcon);
		void AttachBadgeIcon(LayoutElementUiControl badgeIcon);
	}
}
