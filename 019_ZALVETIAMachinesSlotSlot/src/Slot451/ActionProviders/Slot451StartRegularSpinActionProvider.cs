/*
 * Builds the start of a regular spin on engine 0. It halts animations on every engine, starts the
 * looped spin sound and clears the win lines. It then accelerates every reel and waits until each
 * is at speed. Fast spin changes only the speed and the inter-reel delay handed to the reel start.
 */
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ActionProviders
{
    public class Slot451StartRegularSpinActionProvider : ISlotActionProvider
    {
        private const int FastSpinExtraDelay = 500;
        
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IGameConfig _gameConfig;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot451StartRegularSpinActionProvider(
            IMultiReelEngine multiReelEngine,
            IGameConfig gameConfig,
            IReelSoundModel soundModel,
            IMultiEngineReelsLinesObject linesObject,
            ISlotFastSpinConditionProvider fastSpinConditionProvider)
        {
            _multiReelEngine = multiReelEngine;
            _gameConfig = gameConfig;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        public AbstractIntervalAction GetAction()
        {
            // With fast spin on, the speed is the configured SpinSpeed plus FastSpinExtraDelay, so
            // 1500 becomes 2000. Both values are read when GetAction runs and are captured by the
            // reel callback.
            var spinSpeed = _fastSpinConditionProvider.IsFastSpinEnabled()
                ? _gameConfig.RegularSpinConfig.SpinSpeed + FastSpinExtraDelay
                : _gameConfig.RegularSpinConfig.SpinSpeed;

            // With fast spin on, all reels start with no delay between them; otherwise the
            // configured SpinStartDelay separates the reel starts.
            var spinDelay = _fastSpinConditionProvider.IsFastSpinEnabled()
                ? 0
                : _gameConfig.RegularSpinConfig.SpinStartDelay;
            
            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel,
                    _linesObject.MultiLinesRenderObjects[0],
                    _gameConfig.RegularSpinConfig)
                .AddCustom(new FuncIntervalAction(() =>
                {
                    // Animations are stopped on all engines, not only on engine 0, whose reels
                    // this action starts.
                    _multiReelEngine.ReelEngines.ForEach(x => x.StopAllAnimations());
                }))
                .AddCustom(new PlaySoundLoopedAction(_soundModel.GetStartSpinSound()))
                .AddClearLines()
                .AddReelsStart((b, i) =>
                {
                    b.AddStartSpinWithDelayBetweenReels(
                            _gameConfig.RegularSpinConfig.AccelerationDuration,
                            spinSpeed,
                            spinDelay, 1)
                        .AddWaitReelAccelerated();
                })
                .Build();
        }
    }
}
