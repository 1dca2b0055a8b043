/*
 * Updates sticky frames after a spin. The worker does nothing when the current spin response
 * carries a played wheel. Otherwise it processes sticky icons, passing whether free spins are
 * active, and it first plays the icon animation unless fast spin is enabled.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Processors;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Workers
{
    public class Slot450FramesUpdateWorker : IWorker
    {
        private readonly ICondition _isFreeSpins;
        private readonly ICondition _isFastSpin;
        private readonly Slot450FrameIconAnimationController _iconAnimationController;
        private readonly ISlot450StickyIconProcessor _stickyIconProcessor;
        private readonly Core.ReelNetAPI.IResponseProvider<Model.Slot450MaasSpinModel> _spinResponseProvider;
        private readonly IStageHolder _stageHolder;

        public Slot450FramesUpdateWorker(
            Slot450FrameIconAnimationController iconAnimationController,
            ISlot450StickyIconProcessor stickyIconProcessor,
            IConditionProvider conditionProvider,
            Core.ReelNetAPI.IResponseProvider<Model.Slot450MaasSpinModel> spinResponseProvider,
            IStageHolder stageHolder)
        {
            _iconAnimationController = iconAnimationController;
            _stickyIconProcessor = stickyIconProcessor;
            _spinResponseProvider = spinResponseProvider;
            _stageHolder = stageHolder;
            _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
            _isFastSpin = conditionProvider.GetCondition<ICondition>("IsFastSpinEnabled");
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // A non-null PlayedWheel on the current spin response skips all frame work for this
            // spin.
            if (_spinResponseProvider.Current.PlayedWheel != null)
            {
                return;
            }

            // The fast-spin path omits the icon animation entirely.
            if (_isFastSpin.IsSatisfied())
            {
                // This path uses the stage's cancellation token instead of the worker's token, so
                // it is tied to the stage's lifetime rather than to this worker's token.
                await _stickyIconProcessor.ProcessStickyIconsAsync(_stageHolder.CurrentStage.StageCancellationToken,
                    false, _isFreeSpins.IsSatisfied());
            }
            else
            {
                // Awaited to completion before processing starts, so frames update only after the
                // icon animation has finished.
                await _iconAnimationController.PlayIconsAnimationAsync(token).WithCancellation(token);

                // Uses the worker's token, the same one as the animation, unlike the fast-spin
                // path.
                await _stickyIconProcessor.ProcessStickyIconsAsync(token,
                    false, _isFreeSpins.IsSatisfied()).WithCancellation(token);
            }
        }
    }
}
