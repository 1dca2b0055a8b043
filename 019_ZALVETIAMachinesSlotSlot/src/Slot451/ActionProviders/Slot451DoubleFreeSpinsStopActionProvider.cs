/*
 * Builds the stop animation for a spin across every reel engine at once. MultiEngineUtils combines
 * the per-engine stop actions, with DelayPerReelStopFs passed as the delay. Each engine plays its
 * reel-stop sound and stops all of its reels in parallel. Each reel lands on the symbols held for
 * that engine and reel in the multi-engine response holder. A reel gets an extra landing delay
 * when the current spin response shows the first scatter icon at a position tied to that engine
 * and reel.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ActionProviders
{
    public class Slot451DoubleFreeSpinsStopActionProvider : ISlotActionProvider
    {
        private readonly Slot451ReelStopConfig _reelStopConfig;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IMultiEngineResponseHolder _responseHolder;
        private readonly IReelSoundModel _soundModel;
        private readonly IResponseProvider<Slot451MaasSpinModel> _responseProvider;
        private readonly Slot451IconsConfig _iconsConfig;

        public Slot451DoubleFreeSpinsStopActionProvider(Slot451ReelStopConfig reelStopConfig, IMultiReelEngine multiReelEngine,
            IMultiEngineResponseHolder responseHolder, IReelSoundModel soundModel, IResponseProvider<Slot451MaasSpinModel> responseProvider, Slot451IconsConfig iconsConfig)
        {
            _reelStopConfig = reelStopConfig;
            _multiReelEngine = multiReelEngine;
            _responseHolder = responseHolder;
            _soundModel = soundModel;
            _responseProvider = responseProvider;
            _iconsConfig = iconsConfig;
        }

        public AbstractIntervalAction GetAction()
        {
            return MultiEngineUtils.CreateAllEnginesParallelActionWithDelay(_multiReelEngine.ReelEngines, GetSlotStopAction, _reelStopConfig.DelayPerReelStopFs);
        }

        /// <summary>
        /// For each reel, the steps run in this order: stop on
        /// SubViewReels[engineIndex][reelIndex], wait DelayPerReelStopFs, wait LandingDelay if the
        /// condition holds, then wait until the reel has stopped. Both delays come before the final
        /// wait.
        /// </summary>
        private AbstractIntervalAction GetSlotStopAction(int engineIndex)
        {
            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, BuildType.Parallel).AddReelStopSound().AddMultipleReelsStopAction(this.GetStopReels(engineIndex), 
                (sb, reelIndex) => sb
                    .AddReelStop(_responseHolder.SubViewReels[engineIndex][reelIndex])
                    .AddDelay(_reelStopConfig.DelayPerReelStopFs)
                    .AddDelayIf(_reelStopConfig.LandingDelay, () => LandingDelayCondition(engineIndex, reelIndex))
                    .AddWaitReelStop()).Build();
        }
        
        /// <summary>
        /// Reads ViewReels as reel first and row second, and compares with ScatterIcons[0] only.
        /// For example, engine 2 and reel 3 test ViewReels[3][1]. Engine 0 never gets a landing
        /// delay.
        /// </summary>
        private bool LandingDelayCondition(int engineIndex, int reelIndex)
        {
            // For engineIndex 0 the row index would be -1, so no landing delay applies.
            return engineIndex > 0 && _responseProvider.Current.ViewReels[reelIndex][engineIndex - 1] == _iconsConfig.ScatterIcons[0];
        }
        
        /// <summary>
        /// Lists every reel index of the engine in order, for example [0,1,2] for three reels. An
        /// engine with no reels gives an empty array.
        /// </summary>
        private int[] GetStopReels(int engineIndex)
        {
            var reels = new List<int>();
            for(var reelIndex = 0; reelIndex < _multiReelEngine.ReelEngines[engineIndex].ReelConfig.ReelCount; ++reelIndex)
                reels.Add(reelIndex);
            return reels.ToArray();
        }
    }
}
