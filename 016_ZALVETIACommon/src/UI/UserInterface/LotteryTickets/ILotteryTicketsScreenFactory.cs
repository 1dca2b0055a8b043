/*
 * Declares a factory for lottery ticket controls, the toaster, tooltips and the tutorial; every
 * method returns a Task, so each result must be awaited.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.ShowingProcessors;

namespace ZALVETIA.Common.UI.UserInterface.LotteryTickets
{
    public interface ILotteryTicketsScreenFactory
    {
        Task<ITicketInventoryUiControl> GetLotteryTicketUiControl();
        Task<TicketsToaster> GetLotteryTicketsToasterAsync();
        /// <summary>
        /// Fully qualified so that the returned type comes from the
        /// Common.UserInterface.LotteryTickets namespace rather than being resolved from this
        /// file's UI namespace.
        /// </summary>
        Task<ZALVETIA.Common.UserInterface.LotteryTickets.LotteryTopPanelTooltip> GetLotteryTopPanelTooltipAsync();
        Task<LotteryTutorial> PachinkoTutorialPopup();
        Task<LotteryTopPanelLockedTooltip> GetLotteryLockedTooltipAsync();
        Task<ITicketInventoryUiControl> GetLockedTicketUiControl();
    }
}
