using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Tally;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Workers
{
    /// <summary>
    /// Ends a re-spins round (as 455's without a mode switch): the footer busy, the reels' stop
    /// and the round's end told, the counter hidden, the regular engine back on random regular icons, the tally cleared,
    /// the footer out of re-spins mode and idle.
    /// </summary>
    public class Slot451EndOfReSpinsWorker : IWorker
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ISpinStopFooter _footer;
        private readonly Slot451ReSpinReelStateController _reSpinReelStateController;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
        private readonly Slot451TallyController _tallyController;

        public Slot451EndOfReSpinsWorker(IEventAggregator eventAggregator, ISpinStopFooter footer,
            Slot451ReSpinReelStateController reSpinReelStateController, ICustomReSpinsIndicatorController reSpinCounterController,
            Slot451TallyController tallyController)
        {
            _eventAggregator = eventAggregator;
            _footer = footer;
            _reSpinReelStateController = reSpinReelStateController;
            _reSpinCounterController = reSpinCounterController;
            _tallyController = tallyController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            _footer.ToBusyStop();
            _eventAggregator.SendMessage<Stop>();
            _eventAggregator.SendMessage<End>();
            _reSpinCounterController.HideIndicator();
            _reSpinReelStateController.FillMainEngineReelWithRandomRegularIcons();
            _tallyController.Reset();
            _footer.SetReSpinMode(false);
            _footer.ToIdleSpin();
            return Task.CompletedTask;
        }
    }
}
