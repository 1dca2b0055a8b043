/*
 * Builds the start animation for a spin across every reel engine at once. GetAction hands
 * GetSingleEngineAction to MultiEngineUtils, along with DelayPerReelStop from the stop config as
 * the delay. Each engine's action clears its drawn win lines, then starts every reel on that
 * engine with the engine's own regular-spin acceleration duration and speed, and waits until the
 * reels have accelerated. All lookups use the engine index, so the reel engines, the line render
 * objects and the game configs must be in the same order.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ActionProviders
{
    public class Slot451DoubleFreeSpinsStartActionProvider : ISlotActionProvider
    {
        private readonly Slot451ReelStopConfig _reelStopConfig;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly IMultiGameConfig _gameConfig;

        public Slot451DoubleFreeSpinsStartActionProvider(Slot451ReelStopConfig reelStopConfig, IMultiReelEngine multiReelEngine, IReelSoundModel soundModel, IMultiEngineReelsLinesObject linesObject, IMultiGameConfig gameConfig) 
        {
            _reelStopConfig = reelStopConfig;
            _multiReelEngine = multiReelEngine;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _gameConfig = gameConfig;
        }

        public AbstractIntervalAction GetAction()
        {
            return MultiEngineUtils.CreateAllEnginesParallelActionWithDelay(_multiReelEngine.ReelEngines, GetSingleEngineAction, _reelStopConfig.DelayPerReelStop);
        }
        
        
        /// <summary>
        /// Builds the action for one engine, with its steps run in parallel. The same engine index
        /// picks the engine, its line render object and its RegularSpinConfig, so the three
        /// collections must be at least as long as ReelEngines.
        /// </summary>
        private AbstractIntervalAction GetSingleEngineAction(int engineIndex)
        {
            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, 
                    _linesObject.MultiLinesRenderObjects[engineIndex], _gameConfig.GameConfigs[engineIndex].RegularSpinConfig, BuildType.Parallel)
                .AddClearLines().AddExactReelsStart(GetStartingReels(engineIndex),
                    (b, i) => b.AddStartSpin(_gameConfig.GameConfigs[engineIndex].RegularSpinConfig.AccelerationDuration,
                            _gameConfig.GameConfigs[engineIndex].RegularSpinConfig.SpinSpeed, 1)
                        .AddWaitReelAccelerated()).Build();
        }
        
        

        /// <summary>
        /// Returns every reel index of the engine in order. For example, a ReelCount of 5 gives
        /// [0,1,2,3,4]. A ReelCount of 0 gives an empty array, so no reel is started.
        /// </summary>
        private int[] GetStartingReels(int engineIndex)
        {
            var reels = new List<int>();
            var engine = _multiReelEngine.ReelEngines[engineIndex];
            
            for(var reelIndex = 0; reelIndex < engine.ReelConfig.ReelCount; ++reelIndex)
                reels.Add(reelIndex);
            
            return reels.ToArray();
        }
    }
}
