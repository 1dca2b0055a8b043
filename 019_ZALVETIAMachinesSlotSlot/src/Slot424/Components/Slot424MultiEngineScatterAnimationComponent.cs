/*
 * Scatter animation component for Slot424's multi-engine reels that replaces the scatter line
 * animation with a zero-length action and builds its own reel stop sequence. The stop sequence is
 * built on the first reel engine, stopping reels one after another with stop sounds, each landing
 * on the current response's view reels. Before the stops, and only when fast spin is off, landing
 * animators process the current and previous responses, and each reel stop is followed by the
 * summed landing delay.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Components
{
    internal class Slot424MultiEngineScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot424MultiEngineScatterAnimationComponent(
            IList<ILandingAnimator> landingAnimators,
            IResponseProvider<SpinResponse> responseProvider,
            IMultiReelEngine multiReelEngine,
            IReelSoundModel soundModel,
            ISlotFastSpinConditionProvider fastSpinConditionProvider)
        {
            _landingAnimators = landingAnimators;
            _responseProvider = responseProvider;
            _multiReelEngine = multiReelEngine;
            _soundModel = soundModel;
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        /// <summary>
        /// Returns a zero-duration empty interval, so no scatter line animation plays.
        /// </summary>
        protected override AbstractIntervalAction BuildScatterLineAnimation(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
        {
            return new EmptyIntervalAction(0f);
        }

        protected override AbstractIntervalAction CreateSlotStopAction(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
        {
            // Only ReelEngines[0] is passed to the builder, and SeriesByReel stops reels in
            // sequence. A reel's delay is the sum of GetDelayForReel(0, reelIndex) over all
            // landing animators, so animators returning 0.2 and 0.3 give 0.5; the delay is skipped
            // when fast spin is on.
            SlotStopActionBuilder slotStopActionBuilder = new SlotStopActionBuilder(_multiReelEngine.ReelEngines[0],
                    _soundModel, BuildType.SeriesByReel)
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) => rb.AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
                    .AddDelayIf(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex)), () => !_fastSpinConditionProvider.IsFastSpinEnabled()))
                .AddWaitSlotStop();
            // The function action comes first in the series, so the landing animators have
            // processed both responses before any reel starts stopping.
            return new SeriesAction(new FuncIntervalAction(
                    () =>
                    {
                        // Fast spin skips landing processing as well as the landing delays.
                        if (!_fastSpinConditionProvider.IsFastSpinEnabled())
                        {
                            BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous,
                                _landingAnimators);
                        }
                    },
                    true), slotStopActionBuilder.Build());
        }
    }
}
