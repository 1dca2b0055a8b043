/*
 * GetAction builds a single sequenced start action for the engine at RegularEngineIndex. It first
 * stops icon animations on every engine, not only the regular one, then loops the start sound and
 * clears the lines. Finally it starts each reel with the acceleration, speed and start delay of
 * the game config's RegularSpinConfig. Each reel's step ends once that reel has accelerated.
 */
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using Evtero.Actions;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.ActionProviders
{
    /// <summary>
    /// Starts a regular spin (as the MAAS machines' start beside it): every
    /// engine's icon animations stopped, the start sound looped, the lines cleared, then the regular engine's reels
    /// started one after another with the regular spin config.
    /// </summary>
    public class Slot442StartRegularSpinActionProvider : ISlotActionProvider
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IGameConfig _gameConfig;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        /// <summary>
        /// Only its ParamsConfig.RegularEngineIndex is read, to choose both the engine and its
        /// lines.
        /// </summary>
        private readonly Slot442MainConfig _mainConfig;

        public Slot442StartRegularSpinActionProvider(IMultiReelEngine multiReelEngine, IGameConfig gameConfig,
            IReelSoundModel soundModel, IMultiEngineReelsLinesObject linesObject, Slot442MainConfig mainConfig)
        {
            _multiReelEngine = multiReelEngine;
            _gameConfig = gameConfig;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _mainConfig = mainConfig;
        }

        public Evtero.Actions.Interval.AbstractIntervalAction GetAction()
        {
            // The same index chooses the reel engine and its lines render object, so both lists
            // must follow the same engine order.
            var engineIndex = _mainConfig.ParamsConfig.RegularEngineIndex;
            // RegularSpinConfig is read in every state; this provider never picks another spin
            // config.
            var spinConfig = _gameConfig.RegularSpinConfig;
            // The first custom step runs StopAllAnimations over all of ReelEngines, so cell
            // engines left animating from another mode are stilled as well.
            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel,
                    _linesObject.MultiLinesRenderObjects[engineIndex], spinConfig, BuildType.Sequence)
                .AddCustom(new FuncIntervalAction(() => _multiReelEngine.ReelEngines.ForEach(engine => engine.StopAllAnimations()), true))
                .AddCustom(new PlaySoundLoopedAction(_soundModel.GetStartSpinSound()))
                .AddClearLines()
                .AddReelsStart((b, i) => b
                    .AddStartSpinWithDelayBetweenReels(spinConfig.AccelerationDuration, spinConfig.SpinSpeed, spinConfig.SpinStartDelay)
                    .AddWaitReelAccelerated(), BuildType.List)
                .Build();
        }
    }
}
