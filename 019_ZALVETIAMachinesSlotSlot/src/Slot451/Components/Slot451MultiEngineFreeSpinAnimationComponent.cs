/*
 * Drives the free-spin reel animation on a multi-engine slot, using the first reel engine and
 * first line renderer with the free-spin config. Initialize replaces the animations of the
 * stop-to-free-spin and stop-to-end-free-spin transitions with zero-length actions. The start
 * animation halts animations on every engine, clears lines and spins the reels up with staggered
 * delays. The stop animation lands each reel on the current response's view reels and waits an
 * extra time summed from the landing animators.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Components
{
    internal class Slot451MultiEngineFreeSpinAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        /// <summary>
        /// Landing animators whose per-reel delays are added together into each reel's stop wait.
        /// </summary>
        private IList<ILandingAnimator> _landingAnimators;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IGameConfig _gameConfig;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;

        public Slot451MultiEngineFreeSpinAnimationComponent(IMultiReelEngine multiReelEngine, IGameConfig gameConfig,
            IReelSoundModel soundModel, IMultiEngineReelsLinesObject linesObject,
            IList<ILandingAnimator> landingAnimators, IResponseProvider<SpinResponse> responseProvider)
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
            // The lazy factories produce empty zero-duration actions, so these two transitions add
            // no animation time. They are set after base.Initialize has run.
            GameStateMachine.StopToFreeSpin.SetLazyAnimation(() => new EmptyIntervalAction(0));
            GameStateMachine.StopToEndFreeSpin.SetLazyAnimation(() => new EmptyIntervalAction(0));
        }

        /// <summary>
        /// spinConfig is not used here. All timing comes from FreeSpinConfig.
        /// </summary>
        protected override AbstractIntervalAction CreateStartSpinAnimation(ISpinConfig spinConfig)
        {
            return new SlotStartActionBuilder(_multiReelEngine.ReelEngines[0],
                    _soundModel, _linesObject.MultiLinesRenderObjects[0], _gameConfig.FreeSpinConfig)
                .AddCustom(new FuncIntervalAction(() =>
                {
                    // Halts leftover animations on every engine, not only the first, before lines
                    // are cleared and the reels start.
                    _multiReelEngine.ReelEngines.ForEach(x => x.StopAllAnimations());
                }))
                .AddClearLines()
                .AddReelsStart((b, i) =>
                {
                    // Built with BuildType.SingleReel, each reel gets its acceleration, speed and
                    // start delay, and then waits until it is at speed.
                    b.AddStartSpinWithDelayBetweenReels(_gameConfig.FreeSpinConfig.AccelerationDuration,
                            _gameConfig.FreeSpinConfig.SpinSpeed, _gameConfig.FreeSpinConfig.SpinStartDelay)
                        .AddWaitReelAccelerated();
                }, BuildType.SingleReel)
                .Build();
        }

        /// <summary>
        /// The response and soundModel parameters are not used. Reel symbols come from
        /// _responseProvider.Current and sound from the injected model, so the provider must
        /// already hold this spin's response.
        /// </summary>
        protected override AbstractIntervalAction CreateSlotStopAction(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response, ISpinConfig spinConfig,
            ReelsEngine.IReelSoundModel soundModel)
        {
            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel)
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) =>
                {
                    rb.AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
                        .AddDelay(_gameConfig.FreeSpinConfig
                            .SpinStopDelay)
                        .AddDelay(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex)));
                })
                .AddWaitSlotStop()
                .Build();
        }
    }
}
