/*
 * Supplies the free-spin start and stop animations for the multi-engine reels. They are built as
 * interval actions around the first reel engine and the first lines render object, using the
 * free-spin config timings. Initialize replaces the stop-to-free-spin and stop-to-end-free-spin
 * transition animations with zero-length empty actions. The start animation cleans up the
 * double-paying-symbols feature, stops all reel animations, clears lines and spins the reels up.
 * The stop animation lands each reel on the current response's view reels and waits for the whole
 * slot to stop.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Controller;
using Evtero.Actions.Interval;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.MultiEngine.Actions.Symbols
{
    internal class Slot442MultiEngineFreeSpinAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly Slot442DoublePayingSymbolsFeatureController _doublePayingSymbolsFeatureController;
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IGameConfig _gameConfig;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        
        public Slot442MultiEngineFreeSpinAnimationComponent(
            IMultiReelEngine multiReelEngine, 
            IGameConfig gameConfig,
            IReelSoundModel soundModel, 
            IMultiEngineReelsLinesObject linesObject, 
            IList<ILandingAnimator> landingAnimators,
            IResponseProvider<SpinResponse> responseProvider,
            Slot442DoublePayingSymbolsFeatureController doublePayingSymbolsFeatureController)
        {
            _multiReelEngine = multiReelEngine;
            _gameConfig = gameConfig;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _landingAnimators = landingAnimators;
            _responseProvider = responseProvider;
            _doublePayingSymbolsFeatureController = doublePayingSymbolsFeatureController;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Each lazy factory yields a fresh zero-duration action, so entering and leaving free
            // spins plays no transition animation.
            GameStateMachine.StopToFreeSpin.SetLazyAnimation(() => new EmptyIntervalAction(0));
            GameStateMachine.StopToEndFreeSpin.SetLazyAnimation(() => new EmptyIntervalAction(0));
        }

        protected override AbstractIntervalAction CreateStartSpinAnimation(ISpinConfig spinConfig)
        {
            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel,
                    _linesObject.MultiLinesRenderObjects[0], _gameConfig.FreeSpinConfig, BuildType.Async)
                .AddCustom( _doublePayingSymbolsFeatureController.Cleanup())
                .AddCustom(new Evtero.Actions.FuncIntervalAction(
                    () => _multiReelEngine.ReelEngines.ForEach(x => x.StopAllAnimations()), true))
                .AddClearLines()
                .AddReelsStart((b, i) =>
                {
                    // Passes the free-spin acceleration duration, spin speed and start delay to
                    // the staggered reel start. The wait that follows keeps the action running
                    // until the reels report that they have accelerated.
                    b.AddStartSpinWithDelayBetweenReels(_gameConfig.FreeSpinConfig.AccelerationDuration, 
                        _gameConfig.FreeSpinConfig.SpinSpeed, _gameConfig.FreeSpinConfig.SpinStartDelay);
                    b.AddWaitReelAccelerated();
                }, BuildType.Async)

                .Build();
        }

        protected override AbstractIntervalAction CreateSlotStopAction(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response, ISpinConfig spinConfig, ReelsEngine.IReelSoundModel soundModel)
        {
            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel, BuildType.Sync)
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) =>
                {
                    // Stop symbols come from _responseProvider.Current, not from the response
                    // argument. After each reel stops, it waits SpinStopDelay plus the summed
                    // landing delays of every animator for engine 0 and that reel; for example,
                    // delays of 0.2 and 0.3 add 0.5.
                    rb.AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
                        .AddDelay(_gameConfig.FreeSpinConfig.SpinStopDelay)
                        .AddDelay(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex)));
                }, BuildType.Async)
                .AddWaitSlotStop().Build();
        }
    }
}
