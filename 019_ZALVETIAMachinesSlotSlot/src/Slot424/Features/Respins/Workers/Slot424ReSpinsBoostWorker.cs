/*
 * A respins worker that sticks and sets up icons and, when the boost condition holds, sets and
 * shows multipliers. Cancellation ends it quietly. Any other exception sends a crash event, logs a
 * feature error and opens a blocking error popup. The worker then throws
 * OperationCanceledException, so the caller sees the failure as a cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.SomethingWentWrong;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.BlockingAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Workers
{
    public class Slot424ReSpinsBoostWorker : IWorker
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Slot424StickyIconsController _stickyIconsController;
        private readonly Slot424StickyAnimationController _stickyAnimationController;
        private readonly ICondition _isBoostFeatureTriggered;
        private readonly IMachineOpenPopupManager _machineOpenPopupManager;
        private readonly IFeaturesErrorsEventStream _featuresErrorsEventStream;

        public Slot424ReSpinsBoostWorker(IEventAggregator eventAggregator,
            Slot424StickyIconsController stickyIconsController,
            IConditionProvider conditionProvider,
            Slot424StickyAnimationController stickyAnimationController, 
            IMachineOpenPopupManager machineOpenPopupManager, 
            IFeaturesErrorsEventStream featuresErrorsEventStream)
        {
            _eventAggregator = eventAggregator;
            _stickyIconsController = stickyIconsController;
            _stickyAnimationController = stickyAnimationController;
           
            _machineOpenPopupManager = machineOpenPopupManager;
            _featuresErrorsEventStream = featuresErrorsEventStream;

            // Fetched once here, but evaluated only after the icons have been stuck, so it
            // reflects the state at that point rather than at worker start.
            _isBoostFeatureTriggered = conditionProvider.GetCondition<ICondition>("IsBoostFeatureTriggered");
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            try
            {
                await _stickyIconsController.StickAndSetUpIconsAsync(token);
                if (_isBoostFeatureTriggered.IsSatisfied())
                {
                    // Values are set before the show call is awaited, so the animation follows the
                    // multipliers just assigned.
                    _stickyAnimationController.SetMultipliers();
                    await _stickyAnimationController.ShowMultipliersAsync(token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // The crash event goes out first, before logging and before the popup is awaited.
                _eventAggregator.SendMessage<Slot424ReSpinsCrashOccursEvent>();
                // Logged under the same error type that the recovery worker uses.
                _featuresErrorsEventStream.LogFeatureError(GameErrorsEventType.RespinsRecoveryWorkerException, e.Message, e);
                // The OperationCanceledException thrown after the popup is raised from inside this
                // catch block, so it is not caught by the handler above and escapes DoWorkAsync.
                await ShowSomethingWentWrongPopup(token);
            }
        }

        private async Task ShowSomethingWentWrongPopup(CancellationToken token)
        {
            // The popup is opened as a blocking action of the custom respin flow, sourced from a
            // feature.
            await _machineOpenPopupManager.OpenPopupAsync<SlotSomethingWentWrongPopupController, Unit, Unit>(
                Unit.Nothing,
                token,
                BlockingActionCommandType.CustomRespinFlow,
                true,
                BlockingActionSource.Feature
            );
            // Raised only after the popup call returns, so the caller's flow stops as if the work
            // had been cancelled.
            throw new OperationCanceledException();
        }
    }
}
