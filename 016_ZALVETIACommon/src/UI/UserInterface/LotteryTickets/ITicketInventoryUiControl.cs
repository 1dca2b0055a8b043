/*
 * Declares a disposable ticket counter with plain setters for the current and required values,
 * awaitable reward and spend updates, and an inventory-button event.
 */
using System;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.LotteryTickets
{
	public interface ITicketInventoryUiControl: IDisposable
	{
		event Action OnInventoryButtonClicked;
		int SpendTicketsDuration { get; }
		Task StartPachinkoAnimationAsync();
		void SetValue(long value);
		void SetRequiredValue(long requiredValue);
		Task RewardTickets(long newValue);
		Task SpendTickets(long newValue);
	}
}
