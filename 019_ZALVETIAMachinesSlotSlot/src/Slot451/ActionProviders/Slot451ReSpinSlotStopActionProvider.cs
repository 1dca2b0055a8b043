/*
 * Builds the re-spin stop sequence for every reel engine. Each engine's reels stop in order on the
 * symbols from the response holder's sub-view for that engine. A reel gets an extra landing pause
 * when the spin model shows the first configured scatter icon at the matching view cell. The
 * engine collection helper combines the per-engine actions, with DelayPerReelStop as its delay.
 */
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using Evtero.Actions.Interval;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ActionProviders
{
    public class Slot451ReSpinSlotStopActionProvider : ISlotActionProvider
    {
        private const int DelayPerReelStop = 100;
        private const int LandingDelay = 600;

        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IMultiEngineResponseHolder _responseHolder;
        private readonly IReelSoundModel _soundModel;
        private readonly IResponseProvider<Slot451MaasSpinModel> _responseProvider;
        private readonly Slot451IconsConfig _iconsConfig;

        public Slot451ReSpinSlotStopActionProvider(
            IMultiReelEngine multiReelEngine,
            IMultiEngineResponseHolder responseHolder,
            IReelSoundModel soundModel,
            IResponseProvider<Slot451MaasSpinModel> responseProvider,
            Slot451IconsConfig iconsConfig
            )
        {
            _multiReelEngine = multiReelEngine;
            _responseHolder = responseHolder;
            _soundModel = soundModel;
            _responseProvider = responseProvider;
            _iconsConfig = iconsConfig;
        }
        
        public AbstractIntervalAction GetAction()
        {
            return _multiReelEngine.ReelEngines.CreateAllEnginesParallelActionWithDelay(GetSlotStopAction, DelayPerReelStop);
        }
        
        private AbstractIntervalAction GetSlotStopAction(int engineIndex)
        {
            // Per reel: stop on SubViewReels[engine][reel], wait DelayPerReelStop, wait
            // LandingDelay more only if the landing condition holds, then wait for the reel to
            // stop. A scatter reel therefore pauses 100 + 600 before that wait.
            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, BuildType.SingleAction)
                .AddReelStopSound()
                .AddMultipleReelsStopAction(GetStopReels(engineIndex), (sb, reelIndex) =>
                {
                    sb.AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex])
                        .AddDelay(DelayPerReelStop)
                        .AddDelayIf(LandingDelay, () => LandingDelayCondition(engineIndex, reelIndex))
                        .AddWaitReelStop();
                })
                .Build();
        }

        /// <summary>
        /// The view is indexed [reel][engine - 1], so engine 0 would read index -1; it gets no
        /// landing delay.
        /// </summary>
        private bool LandingDelayCondition(int engineIndex, int reelIndex)
        {
            // Only the first entry of ScatterIcons is compared, so other scatter ids never trigger
            // the delay.
            return engineIndex > 0 && _responseProvider.Current.ViewReels[reelIndex][engineIndex - 1] == _iconsConfig.ScatterIcons[0];
        }
        
        private int[] GetStopReels(int engineIndex)
        {
            // Lists all reel indices of the engine, from 0 to ReelCount - 1, in order.
            return Enumerable.Range(0, _multiReelEngine.ReelEngines[engineIndex].ReelConfig.ReelCount).ToArray();
        }
    }
}
