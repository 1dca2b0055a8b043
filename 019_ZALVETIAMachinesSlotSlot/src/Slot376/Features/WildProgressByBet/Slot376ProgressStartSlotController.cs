/*
 * Start-of-slot hook that locks the buy bonus button, runs the progress flow with start set to
 * true, and then unlocks the button. RunFlow catches its own exceptions, so the unlock message
 * follows once the flow completes. Neither the lock nor the unlock message is awaited.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Slot.Slot.Slot376.BuyBonus.Events;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    public class Slot376ProgressStartSlotController : IStartSlotController
    {
        private readonly Slot376ProgressFlowController _progressFlowController;
        private readonly IEventAggregator _eventAggregator;

        public Slot376ProgressStartSlotController(Slot376ProgressFlowController progressFlowController, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _progressFlowController = progressFlowController;
        }

        public async Task StartAsync(CancellationToken token)
        {
            _eventAggregator.SendMessageAsync<Slot376BuyBonusButtonEvents.Lock>();
            await _progressFlowController.RunFlow(true);
            _eventAggregator.SendMessageAsync<Slot376BuyBonusButtonEvents.Unlock>();
        }
    }
}
