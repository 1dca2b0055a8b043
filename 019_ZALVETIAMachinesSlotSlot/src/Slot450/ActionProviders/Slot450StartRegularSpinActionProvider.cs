/*
 * Builds the action that starts a regular spin. The chain stops animations on every reel engine,
 * starts the looped start-spin sound, removes sticky icons and clears lines. It then starts the
 * reels with a delay between them and waits for each to accelerate, built in multi-engine mode.
 * The builder itself is given reel engine 0, lines render object 0 and the regular spin config.
 */
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.ActionProviders
{
    public class Slot450StartRegularSpinActionProvider : ISlotActionProvider
    {
        /// <summary>
        /// Added to the configured SpinSpeed when fast spin is on, so a SpinSpeed of 1000 becomes
        /// 1500. The unit is whatever SpinSpeed uses.
        /// </summary>
        private const int FastSpinExtraDelay = 500;
        
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IGameConfig _gameConfig;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
        private readonly IStickyIconController _stickyIconController;

        public Slot450StartRegularSpinActionProvider(IMultiReelEngine multiReelEngine,
            IGameConfig gameConfig, IReelSoundModel soundModel, 
            IMultiEngineReelsLinesObject linesObject,
            ISlotFastSpinConditionProvider fastSpinConditionProvider, 
            IStickyIconController stickyIconController)
        {
            _multiReelEngine = multiReelEngine;
            _gameConfig = gameConfig;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _fastSpinConditionProvider = fastSpinConditionProvider;
            _stickyIconController = stickyIconController;
        }

        public AbstractIntervalAction GetAction()
        {
            // Evaluated once when the action is built, so turning fast spin on or off later does
            // not change this spin.
            var spinSpeed = _fastSpinConditionProvider.IsFastSpinEnabled()
            ? _gameConfig.RegularSpinConfig.SpinSpeed + FastSpinExtraDelay
                : _gameConfig.RegularSpinConfig.SpinSpeed;

            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel, _linesObject.MultiLinesRenderObjects[0],
                    _gameConfig.RegularSpinConfig)
                .AddCustom(new Evtero.Actions.FuncIntervalAction(() =>
                {
                    // Runs as a step of the action rather than at build time, and covers all
                    // engines, not only engine 0.
                    _multiReelEngine.ReelEngines.ForEach(x => x.StopAllAnimations());
                }))
                .AddCustom(new PlaySoundLoopedAction(_soundModel.GetStartSpinSound()))
                .AddCustom(new Evtero.Actions.FuncIntervalAction(() =>
                {
                    _stickyIconController.RemoveIcons();
                }))
                .AddClearLines()
                .AddReelsStart((b, i) =>
                {
                    b
                        .AddStartSpinWithDelayBetweenReels(_gameConfig.RegularSpinConfig.AccelerationDuration, spinSpeed)
                        .AddWaitReelAccelerated();
                }, BuildType.Multiengine)
                .Build();
        }
    }
}
