/*
 * Builds the action that stops the reels after a re-spin, using the current spin response.
 * GetAction first passes the current and previous responses to the landing animators. It then
 * walks the reel columns. For each column it asks the helper which engines belong to it and uses
 * the largest landing delay any animator reports for them. GetStopReelsAction stops all of a
 * column's engines in parallel, while the columns themselves stop in series. A fade-out of the
 * start-spin sound is added at the end only for manual spins.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.ActionProviders
{
    public class Slot417ReSpinSlotStopActionProvider : ISlotActionProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly ISlotStateProvider _slotStateProvider;
        private readonly Slot355ReelEngineHelper _reelEngineHelper;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        /// <summary>
        /// Gives each engine's stop target through SubViewReels, indexed by engine and then by
        /// reel.
        /// </summary>
        private readonly IMultiEngineResponseHolder _responseHolder;
        private IList<ILandingAnimator> _landingAnimators;
        private readonly Slot417MainConfig _mainConfig;

        public Slot417ReSpinSlotStopActionProvider(
            IResponseProvider<SpinResponse> responseProvider,
            ISlotStateProvider slotStateProvider,
            Slot355ReelEngineHelper reelEngineHelper,
            IMultiReelEngine multiReelEngine,
            IReelSoundModel soundModel,
            IMultiEngineResponseHolder responseHolder,
            IList<ILandingAnimator> landingAnimators, 
            Slot417MainConfig mainConfig)
        {
            _responseProvider = responseProvider;
            _slotStateProvider = slotStateProvider;
            _reelEngineHelper = reelEngineHelper;
            _multiReelEngine = multiReelEngine;
            _soundModel = soundModel;
            _responseHolder = responseHolder;
            _landingAnimators = landingAnimators;
            _mainConfig = mainConfig;
        }

        public AbstractIntervalAction GetAction()
        {
            // Runs before the loop, so the animators have been given the current and previous
            // responses before their per-reel delays are queried.
            BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
            var actions = new List<AbstractIntervalAction>();
            for (int i = 0; i < _mainConfig.ParamsConfig.ReelCount; i++)
            {
                // Engines that make up reel column i. Column order follows 0 to ReelCount - 1.
                var engines = _reelEngineHelper.GetEngineIndexes(i).ToList();
                // Takes the largest delay across every engine of the column and every animator, so
                // the whole column waits as long as its slowest landing. For example, engines [2,
                // 5] with animator delays 0 and 300 for engine 2 and 150 for engine 5 give 300. If
                // either the engine list or _landingAnimators is empty, Max throws
                // InvalidOperationException.
                var delay = engines.Max(x => _landingAnimators.Max(l => l.GetDelayForReel(x, 0)));
                actions.Add(GetStopReelsAction(engines, delay));
            }

            // The start-spin sound is faded only outside autospins and free spins.
            if (!_slotStateProvider.IsAutospins && !_slotStateProvider.IsFreespins)
                actions.Add(new FadeStopSoundAction(_soundModel.GetStartSpinSound().ToSoundWrapper()));

            // The fallback gives a zero-length series when ReelCount is zero and the fade was
            // skipped.
            return actions.Count > 0 ? new SeriesAction(actions) : new SeriesAction(new EmptyIntervalAction(0f));
        }

        private AbstractIntervalAction GetStopReelsAction(List<int> stopReelEngines, int landingReelDelay)
        {
            var actions = new List<AbstractIntervalAction>();
            foreach (var engineIndex in stopReelEngines)
            {
                // For each engine the builder plays the reel stop sound and stops reel 0 on the
                // first sub-view reel from the response. It then waits the column's shared landing
                // delay, waits for that reel to stop, and finally waits for the whole engine to
                // stop.
                var action = new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel,BuildType.ReelEngine).AddReelStopSound()
                    .AddSingleReelStopAction(0, (rb, index)
                        => rb.AddReelStop(_responseHolder.SubViewReels[engineIndex][0]).AddDelay(landingReelDelay).AddWaitReelStop())
                    .AddWaitSlotStop().Build();
                actions.Add(action);
            }

            // Running the engines in parallel lets a column finish only when all its engines have
            // stopped, and only then does the series move on to the next column.
            return new ParallelInterval(actions);
        }
    }
}
