/*
 * Shows a modal hive popup, waits for the player to pick one of its options and turns the picked
 * index into a progress bar size. A one-slot semaphore lets only one popup run at a time. The spin
 * footer is switched to busy while the popup runs and back to idle in the finally block. The
 * picked index also goes to the spin progress controller, which resizes the bar without being
 * awaited. Cancellation or any other error ends the call with 0 instead of a size.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot261.SpinProgress;
using ZALVETIA.Machines.Slot.Slot.Slot343.Popups;
using Core.Utils;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;
using Slots.Common.StagesBase;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot343.Progress
{
    public class Slot343HivePopupController : IDisposable
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("Slot343HivePopupController");
        /// <summary>
        /// Wait passed to GameTimer.Wait after the popup is shown and before DisableButtons(false)
        /// is called and selections are listened for.
        /// </summary>
        private const int PopupClickDelay = 950;
        private readonly ISlotUiControlFactory _factory;
        private readonly ISpinStopFooter _spinStopFooter;
        private readonly ISlot261SpinProgressController _spinProgressController;
        private readonly IStageHolder _stageHolder;
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);
        /// <summary>
        /// Maps the selected index to a bar size: index 1 gives 10. These are the same values, in
        /// the same order, as the base Size list in Slot343ProgressBarSizeCalculator, so its
        /// indexes match these keys.
        /// </summary>
        private readonly Dictionary<int, int> _size = new Dictionary<int, int>
        {
            {0, 7},
            {1, 10},
            {2, 15},
        };

        public Slot343HivePopupController(
            ISlotUiControlFactory factory,
            IStageHolder stageHolder,
            ISlot261SpinProgressController spinProgressController,
            ISpinStopFooter spinStopFooter)
        {
            _factory = factory;
            _stageHolder = stageHolder;
            _spinProgressController = spinProgressController;
            _spinStopFooter = spinStopFooter;
        }

        public async Task<int> ShowPopup(CancellationToken token)
        {
            // The lock is awaited outside the try, so anything it throws skips the catch blocks
            // and leaves the footer untouched.
            using (await _semaphoreSlim.LockWithTagAsync(token))
            {
                try
                {
                    _spinStopFooter?.ToBusySpin();
                    var popup = await _factory.CreateAndInitializeAsync<Slot343HivePopup>(token);
                    // The show task is kept and awaited only after Close, so the code below can
                    // drive the popup while it is on screen.
                    var popupTask = _stageHolder.CurrentStage.Screen.ShowModalSnapshotPopupV3Async(popup, token);
                    await GameTimer.Wait(PopupClickDelay, null, token);
                    popup.DisableButtons(false);
                    // Turns the popup's Selected event into a task that completes with the chosen
                    // index. The handler is attached here and removed through the second lambda.
                    var selection = await TaskUtils
                        .FromEvent<int>(e => popup.Selected += e, e => popup.Selected -= e, token);
                    await popup.HighlightSelectedItemAsync(selection, "win", token);
                    popup.Close();
                    // Handed to TaskHelpers.TrackError rather than awaited, so the size is
                    // returned without waiting for the bar animation.
                    TaskHelpers.TrackError(_spinProgressController.ChangeProgressBarSizeAsync(selection, token));
                    await popupTask;
                    // An index other than 0, 1 or 2 throws KeyNotFoundException here. The catch
                    // below logs it, and the method returns 0.
                    return _size[selection];
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }
                finally
                {
                    // Runs on success too, before the size reaches the caller.
                    _spinStopFooter?.ToIdleSpin();
                }
            }

            // Reached only after cancellation or a logged error.
            return 0;
        }

        public void Dispose()
        {
            _semaphoreSlim.EnterAndDispose();
        }
    }
}
