/*
 * Shows a popup scene modally by publishing a show event that carries the scene object and a
 * completion source, then waits for that source to be resolved. By default it loads the jackpot
 * scene; derived popups pass their own scene path and set the result from their buttons.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using IEventAggregator = Slots.Common.IEventAggregator;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Popups
{
    internal class Slot182JackpotPopup : InnerJackpotPopup
    {
        private readonly IEventAggregator _eventAggregator;

        public Slot182JackpotPopup(MachineEnvironment machineEnvironment, string scenePath = "slot/popups/doubloon_jackpot/scene.object")
            : base(machineEnvironment, scenePath)
        {
            _eventAggregator = machineEnvironment.EventAggregator;
        }

        public async Task<bool> ShowAsync(long winAmount)
        {
            Init(winAmount);
            return await ShowModalAsync(winAmount);
        }

        protected async Task<bool> ShowModalAsync(long winAmount = 0)
        {
            var res = false;
            try
            {
                var showEvent = new SlotEvents.ShowNormalEvent(SceneObject, ShowCompletionSource, true);
                _eventAggregator.SendMessage(showEvent);

                // The result comes from whichever code resolves ShowCompletionSource; a cancelled
                // source ends up as false through the empty catch.
                res = await ShowCompletionSource.Task;
            }
            catch (TaskCanceledException)
            {
            }

            return res;
        }

        protected override void Dispose(bool disposing)
        {
            // The back-button handler is detached and the cancellation registration disposed only
            // when called from Dispose, not from a finalizer.
            if (disposing)
            {
                _backButton.UnsubscribeOnClicked(OnBackButtonClicked);
                _ctsRegistration.Dispose();
            }
        }
    }
}
