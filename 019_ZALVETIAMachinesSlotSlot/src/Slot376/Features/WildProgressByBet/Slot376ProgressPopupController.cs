/*
 * Shows the progress size selection popup and turns the player's choice into a progress length.
 * ShowPopup holds a semaphore so only one popup runs at a time, and the footer stays in busy spin
 * while the popup is open. It stores the chosen length in shared data under "ActiveProgression",
 * plays the highlight, resizes the progress bar and waits for the popup to finish. On cancellation
 * or any error, the footer returns to idle and 0 is returned.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot261.SpinProgress;
using ZALVETIA.Machines.Slot.Slot.Slot343.Popups;
using ZALVETIA.Machines.Shared.SharedServices;
using Core.Utils;
using Evtero;
using Slots.Common;
using ZALVETIA.Common.UserInterface.Popups;
using Slots.Common.FeatureChecker;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    public class Slot376ProgressPopupController : IDisposable
    {
        private const int PopupClickDelay = 950;
        private readonly ISlotUiControlFactory _factory;
        private readonly ISpinStopFooter _spinStopFooter;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly IFramePulse _framePulse;
        private readonly ISlot261SpinProgressController _spinProgressController;
        private readonly IStageHolder _stageHolder;
        private readonly SemaphoreSlim _semaphoreSlim = new(1);
        /// <summary>
        /// Maps the popup's selection index to a progress length, so selection 1 gives 15. An index
        /// outside 0 to 2 throws, and the general catch turns that into a return of 0.
        /// </summary>
        private readonly Dictionary<int, int> _size = new() { { 0, 10 }, { 1, 15 }, { 2, 20 } };

        public Slot376ProgressPopupController(ISlotUiControlFactory factory, IStageHolder stageHolder, ISlot261SpinProgressController spinProgressController, ISpinStopFooter spinStopFooter, ISlotSharedDataStorage sharedDataStorage, IFramePulse framePulse)
        {
            _factory = factory;
            _stageHolder = stageHolder;
            _spinProgressController = spinProgressController;
            _spinStopFooter = spinStopFooter;
            _sharedDataStorage = sharedDataStorage;
            _framePulse = framePulse;
        }

        public void Dispose()
        {
            _semaphoreSlim.EnterAndDispose();
        }

        public async Task<int> ShowPopup(CancellationToken token)
        {
            using (await _semaphoreSlim.LockWithTagAsync(token))
            {
                try
                {
                    _spinStopFooter?.ToBusySpin();
                    var popup = await _factory.CreateAndInitializeAsync<Slot343HivePopup>(token);
                    // The popup task is not awaited yet. After PopupClickDelay the buttons are
                    // disabled and the selection event is awaited.
                    var popupTask = _stageHolder.CurrentStage.Screen.ShowModalSnapshotPopupV3Async(popup, token);
                    await GameTimer.Wait(PopupClickDelay, token: token);
                    popup.DisableButtons();

                    var selection = await TaskUtils.FromEvent<int>(
                        e => { popup.Selected += e; },
                        e => { popup.Selected -= e; },
                        token);

                    _sharedDataStorage.Set("ActiveProgression", _size[selection]);
                    await popup.HighlightSelectedItemAsync(selection,"win",token);
                    popup.Close();
                    // The bar is resized with the selection index, while callers receive the
                    // mapped length from _size.
                    await _spinProgressController.ChangeProgressBarSizeAsync(selection, token);
                    await GameTimer.Wait(1000, _framePulse, token);
                    // The modal popup task is awaited only after the close, the resize and the
                    // further wait.
                    await popupTask;
                    _spinStopFooter?.ToIdleSpin();

                    return _size[selection];
                }
                catch (OperationCanceledException)
                {
                    _spinStopFooter?.ToIdleSpin();
                }
                catch (Exception)
                {
                    _spinStopFooter?.ToIdleSpin();
                }

                return default;
            }
        }
    }
}
