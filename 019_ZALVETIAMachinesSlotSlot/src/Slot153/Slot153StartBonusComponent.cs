/*
 * On bonus recovery, announces an opened popup, waits 200 on the game's frame pulse, starts the
 * bonus with true and then announces the popup closed.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using Evtero;
using ReelsEngine.BaseGame;
using Slots.Common;
using System.Threading;

namespace ZALVETIA.Machines.Slot.Slot.Slot153
{
    class Slot153StartBonusComponent: StateMachineStartBonusComponent
    {
        public Slot153StartBonusComponent():
            base(false)
		{
		}

        protected override async void OnBonusRecovery()
        {
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>(null);
			// A new CancellationToken can never be cancelled, so this wait is never cut short by
			// cancellation.
			await GameTimer.Wait(200, // On recovery, OnBonusRecovery is thrown before BonusGameEndedMessage so StartBonusCompleted method is still activated manually
				((GameEnvironment)MachineEnvironment).Game.FramePulse, new CancellationToken()
			);
            await StartBonusAsync(true);
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsClosed>(null);
        }
    }
}
