/*
 * Drives reel start and stop animations for free spins on the first engine of a multi-reel setup.
 * Initialize swaps the animations of the stop-to-free-spin and stop-to-end-free-spin transitions
 * for empty actions. The start sequence stops animations on every engine, clears lines and then
 * spins up the reels from the free spin config. The stop sequence lands each reel on the reels of
 * the current response and waits out the stop and landing delays.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Components
{
    internal class Slot450MultiEngineFreeSpinAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;

        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IGameConfig _gameConfig;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;

        public Slot450MultiEngineFreeSpinAnimationComponent(IMultiReelEngine multiReelEngine, IGameConfig gameConfig, IReelSoundModel soundModel, IMultiEngineReelsLinesObject linesObject, IList<ILandingAnimator> landingAnimators, IResponseProvider<SpinResponse> responseProvider)
        {
            _multiReelEngine = multiReelEngine;
            _gameConfig = gameConfig;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _landingAnimators = landingAnimators;
            _responseProvider = responseProvider;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Set after base.Initialize, so these empty actions are the last animations set on the
            // two transitions.
            GameStateMachine.StopToFreeSpin.SetLazyAnimation(() => new EmptyIntervalAction());
            GameStateMachine.StopToEndFreeSpin.SetLazyAnimation(() => new EmptyIntervalAction());
        }

        protected override AbstractIntervalAction CreateStartSpinAnimation(ISpinConfig spinConfig)
        {
            // Only ReelEngines[0] and MultiLinesRenderObjects[0] are built into the sequence,
            // though the custom step below stops animations on all engines.
            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel, _linesObject.MultiLinesRenderObjects[0], _gameConfig.FreeSpinConfig, BuildType.FreeSpin)
                .AddCustom(new FuncIntervalAction(() => { _multiReelEngine.ReelEngines.ForEach(x => x.StopAllAnimations()); }))
                .AddClearLines()
                .AddReelsStart((b, i) =>
                {
                    // Acceleration duration, speed and start delay all come from FreeSpinConfig,
                    // the same config passed to the builder above.
                    b.AddStartSpinWithDelayBetweenReels(_gameConfig.FreeSpinConfig.AccelerationDuration,
                        _gameConfig.FreeSpinConfig.SpinSpeed, _gameConfig.FreeSpinConfig.SpinStartDelay,
                        1)
                        .AddWaitReelAccelerated();
                })
                .Build();
        }

        protected override AbstractIntervalAction CreateSlotStopAction(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response,
            ISpinConfig spinConfig, ReelsEngine.IReelSoundModel soundModel)
        {
            // Reel targets come from _responseProvider.Current, and sound comes from the
            // _soundModel field.
            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel, BuildType.Main)
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) => rb.AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
                    .AddDelay(_gameConfig.FreeSpinConfig.SpinStopDelay).AddDelay(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex))))
                .AddWaitSlotStop()
                .Build();
        }
    }
}
