/*
 * Restores an interrupted re-spins round synchronously and returns a completed task. Unlike the
 * begin worker, it adds nothing to the tally and clears no win. It puts the footer busy first,
 * refreshes the fake reels and shows the counter in restore mode. It then enters re-spins mode and
 * publishes Start last.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Workers
{
    /// <summary>
    /// Restores an interrupted re-spins round (as 455's without a mode switch): the footer busy
    /// and in re-spins mode, the fake reels updated, the counter shown, then the round's start told.
    /// </summary>
    public class Slot451ReSpinsRecoveryWorker : IWorker
    {
        private readonly ISpinStopFooter _footer;
        private readonly IFakeReelsController _fakeReels;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;

        public Slot451ReSpinsRecoveryWorker(ISpinStopFooter footer, IFakeReelsController fakeReels, IEventAggregator eventAggregator,
            ICustomReSpinsIndicatorController reSpinCounterController)
        {
            _footer = footer;
            _fakeReels = fakeReels;
            _eventAggregator = eventAggregator;
            _reSpinCounterController = reSpinCounterController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            // Here the footer goes busy before re-spins mode is set, the reverse of the begin
            // worker's order, which sets the mode before any busy state.
            _footer.ToBusySpin();
            _fakeReels.UpdateFakeReels();
            // True marks a restore. The shown Slot451 counter controller ignores the flag and
            // shows the answer's re-spins left either way.
            _reSpinCounterController.ShowIndicator(true);
            _footer.SetReSpinMode(true);
            _eventAggregator.SendMessage<Start>();
            return Task.CompletedTask;
        }
    }
}
