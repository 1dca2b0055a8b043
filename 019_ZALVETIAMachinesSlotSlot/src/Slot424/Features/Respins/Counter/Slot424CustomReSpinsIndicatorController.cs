/*
 * Drives the on-screen respins counter, resolved lazily from the slot scene. ShowIndicator fills
 * the counter from the current response's respin count and shows it, and HideIndicator returns it
 * to its default state. UpdateIndicator writes the number, picks singular or plural wording, and
 * plays a win-then-show sequence when the count reaches three. The two extra-spins methods do
 * nothing.
 */
using ReelsEngine.V2ToV3Migration;
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using Evtero;
using Evtero.Actions;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Counter
{
    public class Slot424CustomReSpinsIndicatorController : ICustomReSpinsIndicatorController
    {
        private const string ReSpinsCounter = "rs_counter";
        /// <summary>
        /// The count at which UpdateIndicator plays the "win" state before settling back on "show".
        /// </summary>
        private const int MaxReSpinsCount = 3;

        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IFramePulse _framePulse;
        private readonly Lazy<ControlNode> _rsCounter;


        public Slot424CustomReSpinsIndicatorController(ISlotSceneProvider slotSceneProvider, 
            IResponseProvider<SpinResponse> responseProvider,
            IFramePulse framePulse)
        {
            _responseProvider = responseProvider;
            _framePulse = framePulse;
            _rsCounter = new Lazy<ControlNode>(
                () => slotSceneProvider.SlotScene.FindById<ControlNode>(ReSpinsCounter)
            );
        }

        public void ShowIndicator(bool isRestore)
        {
            // The text is updated before the show event, so the number is already correct when the
            // counter appears.
            UpdateIndicator(_responseProvider.Current.ReSpinCount);
            _rsCounter.Value.PostStateMachineEvent("show");
        }

        public void HideIndicator()
        {
            _rsCounter.Value.PostStateMachineEvent("default");
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; control returns to them once the text
        /// is set and any win sequence has started.
        /// </summary>
        public async void UpdateIndicator(int value)
        {
            _rsCounter.Value.FindById<BitmapTextNode>("txt_respins").TextRenderer.Text = value.ToString();
            // A value of 1 selects "spin"; every other value, including 0, selects "spins".
            _rsCounter.Value.FindById<ControlNode>("spins").PostStateMachineEvent(value == 1 ? "spin" : "spins");
            try
            {
                if (value == MaxReSpinsCount)
                {
                    // Plays "win" and then "show" in series; for example, a value of 3 runs both
                    // and ends on show. Any exception from the sequence is caught below and goes
                    // no further.
                    await _framePulse.StartActionAsync(new SeriesAction(
                        _rsCounter.Value.PostStateMachineEventAndWait("win", 0),
                        _rsCounter.Value.PostStateMachineEventAndWait("show", 0)));
                }
            }
            catch (Exception)
            {
            }
        }
        
        public void PlayExtraSpinsWon()
        {
        }

        public Task PlayExtraSpinsWonAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }
    }
}
