/*
 * Builds the action that restarts the regular reel engines when a re-spin begins. GetAction
 * shuffles a copy of the configured engine indexes, and CreateAllEnginesStart turns that order
 * into a list of steps run as a SeriesAction. The first step clears the win lines of the animation
 * engine, and each later step starts one engine. GetSingleEngineAction builds each engine's start
 * from that engine's own game config, so engines can accelerate and spin at different speeds.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot379;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.ActionProviders
{
    public class Slot417ReSpinSlotStartActionProvider : ISlotActionProvider
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        /// <summary>
        /// Line renderers indexed by engine; this provider only uses the entry at
        /// _paramsConfig.AnimEngineIndex.
        /// </summary>
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly IMultiGameConfig _gameConfig;
        /// <summary>
        /// Supplies RegularEnginesIndexes, the set of engines to start, and AnimEngineIndex, whose
        /// line renderer is cleared and handed to every builder.
        /// </summary>
        private readonly ISlot355ParamsConfig _paramsConfig;
        
        public Slot417ReSpinSlotStartActionProvider(IMultiReelEngine multiReelEngine, IMultiGameConfig gameConfig, 
            IReelSoundModel soundModel, IMultiEngineReelsLinesObject linesObject, ISlot355ParamsConfig paramsConfig)
        {
            _multiReelEngine = multiReelEngine;
            _gameConfig = gameConfig;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _paramsConfig = paramsConfig;
        }
        public AbstractIntervalAction GetAction()
        {
            // ToList copies the configured indexes, so the Shuffle below reorders only this copy
            // and the config's own sequence keeps its order. An empty index list gives a series
            // that only clears lines.
            var startingOrder = _paramsConfig.RegularEnginesIndexes.ToList();
            startingOrder.Shuffle();
            return new SeriesAction(CreateAllEnginesStart(startingOrder));
            
        }
        
        /// <summary>
        /// The returned list is consumed in order by the SeriesAction in GetAction, so the lines
        /// are cleared before any engine starts, and the engines start one step after another in
        /// the shuffled order.
        /// </summary>
        private List<AbstractIntervalAction> CreateAllEnginesStart(IList<int> startingOrder)
        {
            var actions = new List<AbstractIntervalAction>();
            
            actions.Add(new ClearLinesAction(_linesObject.MultiLinesRenderObjects[_paramsConfig.AnimEngineIndex]));
            for (var i = 0; i < startingOrder.Count; i++)
            {
                // Integer division rounds down to a multiple of five. Positions 0 to 4 give 0,
                // positions 5 to 9 give 5, and position 12 gives 10, so each block of five engines
                // gets the same empty interval.
                var stopSoundAction = new EmptyIntervalAction(i / 5 * 5);
                var reelEngineAction = GetSingleEngineAction(startingOrder[i]);
                // The empty interval and the engine start run side by side inside one step of the
                // series.
                actions.Add(new ParallelInterval(stopSoundAction, reelEngineAction));
            }
            
            return actions;
        }

        /// <summary>
        /// Each engine starts on its own with its own RegularSpinConfig. The engine index selects
        /// the config used for acceleration and speed.
        /// </summary>
        private AbstractIntervalAction GetSingleEngineAction(int engineIndex)
        {
            // Each engine's builder targets that engine's ReelEngines entry and its GameConfigs
            // entry. It is also given the animation engine's line renderer, so every start draws
            // on the same line object. Only reel 0 of the engine gets a start spin.
            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, _linesObject.MultiLinesRenderObjects[_paramsConfig.AnimEngineIndex], _gameConfig.GameConfigs[engineIndex].RegularSpinConfig, BuildType.InstantReelEngine)
                .AddSingleReelStart(0, (b, index) =>
                {
                    b.AddStartSpin(_gameConfig.GameConfigs[engineIndex].RegularSpinConfig.AccelerationDuration , _gameConfig.GameConfigs[engineIndex].RegularSpinConfig.SpinSpeed, 1);
                }).Build();
        }
    }
}
