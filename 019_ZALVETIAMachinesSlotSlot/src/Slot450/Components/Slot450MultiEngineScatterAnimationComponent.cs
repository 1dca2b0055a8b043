/*
 * Builds the reel stop sequence for scatter spins on the first engine, and replaces the scatter
 * line animation with an empty action. Before the reels stop, a step hands the current and
 * previous responses to the landing animators, and each reel waits its landing delay after
 * stopping. Both the landing step and the delay are skipped while fast spin is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Components
{
    internal class Slot450MultiEngineScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot450MultiEngineScatterAnimationComponent(IList<ILandingAnimator> landingAnimators,
            IResponseProvider<SpinResponse> responseProvider,
            IMultiReelEngine multiReelEngine,
            IReelSoundModel soundModel, ISlotFastSpinConditionProvider fastSpinConditionProvider)
        {
            _landingAnimators = landingAnimators;
            _responseProvider = responseProvider;
            _multiReelEngine = multiReelEngine;
            _soundModel = soundModel;
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        protected override AbstractIntervalAction BuildScatterLineAnimation(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
        {
            return new EmptyIntervalAction();
        }

        protected override AbstractIntervalAction CreateSlotStopAction(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
        {
            var actionBuilder = new SlotStopActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel, BuildType.Main)
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) => rb.AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
                    .AddDelayIf(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex)), () => !_fastSpinConditionProvider.IsFastSpinEnabled()))
                .AddWaitSlotStop();

            var reelLandingAction = new FuncIntervalAction(() =>
            {
                // Checked when the action runs, not when it is built.
                if (!_fastSpinConditionProvider.IsFastSpinEnabled())
                {
                    BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
                }
            });

            // The landing step runs first, so the animators have processed the response before the
            // first reel stop.
            return new SeriesAction(reelLandingAction, actionBuilder.Build());
        }
    }
}
