using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin
{
    /// <summary>
    /// Plays a spin's instant win (its answer's InstantWin amount): the instant win's bowl wins, the amount goes into the
    /// footer's win, then the bowl empties for the next fill (as the end of free spins resets it).
    /// </summary>
    public class Slot424InstantWinProcessor
    {
        private const string InstantWinBowl = "InstantWinBowl";

        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        private readonly BowlAggregationController _bowlAggregationController;
        private readonly BowlsController _bowlsController;
        private readonly FooterWinAmountController _winAmountController;

        public Slot424InstantWinProcessor(IResponseProvider<Slot424MaasSpinModel> spinModel, BowlAggregationController bowlAggregationController,
            BowlsController bowlsController, FooterWinAmountController winAmountController)
        {
            _spinModel = spinModel;
            _bowlAggregationController = bowlAggregationController;
            _bowlsController = bowlsController;
            _winAmountController = winAmountController;
        }

        public async Task ProcessAsync(CancellationToken token)
        {
            await _bowlAggregationController.WinAsync(InstantWinBowl, token);
            _winAmountController.AddAmount(_spinModel.Current.InstantWin);
            _bowlsController.Reset(InstantWinBowl);
        }
    }
}
