/*
 * Plays a panel jackpot sector in two steps: the wheel's win animation for that sector, then the
 * footer counting up the amount won. The count-up uses the configured WinCountDuration, and both
 * steps share one cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot369.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.SectorHandlers
{
    /// <summary>A panel jackpot's sector: the wheel shows it won and the footer counts up its amount.</summary>
    public class Slot369WheelSectorJackpotHandler : ISlot369WheelSectorHandler
    {
        private readonly Slot369WheelControllerFacade _wheelController;
        private readonly IFooterWinAmountController _winAmountController;
        private readonly Slot369WheelConfig _wheelConfig;

        public string SectorType { get; }

        public Slot369WheelSectorJackpotHandler(string sectorType, Slot369WheelControllerFacade wheelController,
            IFooterWinAmountController winAmountController, Slot369WheelConfig wheelConfig)
        {
            SectorType = sectorType;
            _wheelController = wheelController;
            _winAmountController = winAmountController;
            _wheelConfig = wheelConfig;
        }

        /// <summary>
        /// The two awaits run in sequence, so the footer starts counting only after the sector's
        /// win animation has finished. Cancelling during the win animation skips the count-up
        /// entirely.
        /// </summary>
        public async Task HandleAsync(Slot369WheelDto wheel, CancellationToken token)
        {
            await _wheelController.ShowSectorWinAsync(SectorType, token);
            await _winAmountController.SetAmountAsync(wheel.WinAmount, _wheelConfig.WinCountDuration, token);
        }
    }
}
