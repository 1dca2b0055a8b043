/*
 * Begins a re-spins round synchronously and returns a completed task. It switches the footer into
 * re-spins mode, clears its win and refreshes the fake reels. It then adds the current answer's
 * re-spins won to the shared tally and shows the counter with the answer's re-spins left. Only
 * then does it publish Start, so listeners of that message find the footer and counter already
 * set.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Tally;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Workers
{
    /// <summary>
    /// Begins a re-spins round (as 455's without a mode switch: the machine's re-spins play on its
    /// grid): the footer in re-spins mode with its win cleared, the fake reels updated, the re-spins won tallied, the
    /// counter shown, then the round's start told.
    /// </summary>
    public class Slot451BeginReSpinsWorker : IWorker
    {
        private readonly ISpinStopFooter _footer;
        private readonly IFakeReelsController _fakeReels;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
        private readonly Slot451TallyController _tallyController;
        /// <summary>
        /// Read at work time rather than captured at construction, so the worker sees the answer
        /// that is current when the round begins.
        /// </summary>
        private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;

        public Slot451BeginReSpinsWorker(ISpinStopFooter footer, IFakeReelsController fakeReels, IEventAggregator eventAggregator,
            ICustomReSpinsIndicatorController reSpinCounterController, Slot451TallyController tallyController,
            IResponseProvider<Slot451MaasSpinModel> spinModel)
        {
            _footer = footer;
            _fakeReels = fakeReels;
            _eventAggregator = eventAggregator;
            _reSpinCounterController = reSpinCounterController;
            _tallyController = tallyController;
            _spinModel = spinModel;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // A cancelled token skips every step: the footer, tally and counter keep their state
            // and Start is not sent.
            if (token.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            _footer.SetReSpinMode(true);
            _footer.ResetWin();
            _fakeReels.UpdateFakeReels();
            // Current may be null. The tally's Add treats a null RespinsWon as no rewards, so the
            // tally stays as it was rather than throwing.
            _tallyController.Add(_spinModel.Current?.RespinsWon);
            _reSpinCounterController.ShowIndicator(false);
            _eventAggregator.SendMessage<Start>();
            return Task.CompletedTask;
        }
    }
}
