/*
 * Declares a ticket collection inbox control set from ticket type, first name, amount and value,
 * with a collect-state flag.
 */
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox.InboxUiControls
{
	public interface ICollectTicketsUiControl
	{
		void SetData(TicketType packageType, string userFirstName, long amount, long value);
		void SetCollectButtonState(bool isCollect);
		void SubscribeButton();
	}
}
