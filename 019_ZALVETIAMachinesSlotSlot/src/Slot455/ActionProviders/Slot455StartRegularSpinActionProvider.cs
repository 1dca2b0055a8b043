/*
 * Builds the start action for a regular spin. The builder is bound to engine 0 and its lines
 * object, but the first step stops animations on every engine. After that, a looped start sound
 * begins, lines are cleared and each reel is started in turn. Whether fast spin is on is read when
 * GetAction is called. That value fixes the spin speed and the delay between reels for the action
 * being built.
 */
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common.Utils;


namespace ZALVETIA.Machines.Slot.Slot.Slot455.ActionProviders
{
    public class Slot455StartRegularSpinActionProvider : ISlotActionProvider
    {
        /// <summary>
        /// Despite its name, this value is added to the spin speed, not to a delay.
        /// </summary>
        private const int FastSpinExtraDelay = 500;

        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IGameConfig _gameConfig;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot455StartRegularSpinActionProvider(IMultiReelEngine multiReelEngine,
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
            // With fast spin, for example, a SpinSpeed of 1500 becomes 2000; otherwise the
            // configured speed is used unchanged.
            var reelSpinSpeed = _fastSpinConditionProvider.IsFastSpinEnabled()
                ? _gameConfig.RegularSpinConfig.SpinSpeed + FastSpinExtraDelay
                : _gameConfig.RegularSpinConfig.SpinSpeed;
            // A zero delay under fast spin starts all reels without a gap between them; otherwise
            // SpinStartDelay separates the reels.
            var spinDelay = _fastSpinConditionProvider.IsFastSpinEnabled() ? 0 : _gameConfig.RegularSpinConfig.SpinStartDelay;

            return new SlotStartActionBuilder(
                    _multiReelEngine.ReelEngines[0],
                    _soundModel,
                    _linesObject.MultiLinesRenderObjects[0],
                    _gameConfig.RegularSpinConfig,
                    BuildType.Sequence)
                .AddCustom(new FuncIntervalAction(() =>
                    {
                        // Animations are stopped on all reel engines, not only on engine 0, which
                        // the rest of the action drives.
                        foreach (var reelEngine in _multiReelEngine.ReelEngines)
                        { 
                            reelEngine.StopAllAnimations();
                        }
                    }, true))
                .AddCustom(new PlaySoundLoopedAction(_soundModel.GetStartSpinSound()))
                .AddClearLines()
                .AddReelsStart((b, i) =>
                {
                    b
      
                        .AddStartSpinWithDelayBetweenReels(_gameConfig.RegularSpinConfig.AccelerationDuration,
                            reelSpinSpeed, spinDelay)
                        .AddWaitReelAccelerated();

                }, BuildType.List)
                .Build();
        }
    }
}
