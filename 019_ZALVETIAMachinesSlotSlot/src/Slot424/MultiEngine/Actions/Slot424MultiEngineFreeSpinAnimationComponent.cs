/*
 * Adapts the shared multi-engine free spin animation for this slot. Initialize replaces the
 * transitions into and out of free spins with empty actions. Each free spin start first clears the
 * sticky icons and then plays the regular spin start action. Each stop is built on the first reel
 * engine from the current spin response, with extra per-reel delays.
 */
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Slot.Slot424.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin;
using Evtero.Actions;
using Evtero.Actions.Interval;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.MultiEngine.Actions
{
    internal class Slot424MultiEngineFreeSpinAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        /// <summary>
        /// Each animator's delay for a reel is added to that reel's stop, and an empty list adds no
        /// delay.
        /// </summary>
        private IList<ILandingAnimator> _landingAnimators;
        private readonly Slot424StartRegularSpinActionProvider _startRegularSpinActionProvider;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IGameConfig _gameConfig;
        private readonly IReelSoundModel _soundModel;
        private readonly Slot424StickyIconsController _stickyIconsController;

        public Slot424MultiEngineFreeSpinAnimationComponent(Slot424StartRegularSpinActionProvider startRegularSpinActionProvider,
            IMultiReelEngine multiReelEngine,
            IGameConfig gameConfig, IReelSoundModel soundModel,
            IList<ILandingAnimator> landingAnimators,
            IResponseProvider<SpinResponse> responseProvider, Slot424StickyIconsController stickyIconsController
            )
        {
            _startRegularSpinActionProvider = startRegularSpinActionProvider;
            _multiReelEngine = multiReelEngine;
            _gameConfig = gameConfig;
            _soundModel = soundModel;
            _landingAnimators = landingAnimators;
            _responseProvider = responseProvider;
            _stickyIconsController = stickyIconsController;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Runs after base.Initialize so these empty actions replace whatever the base set for
            // entering and leaving free spins, and the transitions play nothing.
            GameStateMachine.StopToFreeSpin.SetLazyAnimation(() => new EmptyIntervalAction());
            GameStateMachine.StopToEndFreeSpin.SetLazyAnimation(() => new EmptyIntervalAction());
        }

        protected override AbstractIntervalAction CreateStartSpinAnimation(ISpinConfig spinConfig)
        {
            return new SequenceInterval(
                new FuncIntervalAction(() =>
                {
                    // Runs before the spin start action, so the reels start spinning with no
                    // sticky icons shown.
                    _stickyIconsController.RemoveAllIcons();
                }),
                _startRegularSpinActionProvider.GetAction());
        }

        protected override AbstractIntervalAction CreateSlotStopAction(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response, ISpinConfig spinConfig, ReelsEngine.IReelSoundModel soundModel)
        {
            // Only reel engine 0 is used. The stop symbols come from the provider's current
            // response and the sounds from the injected sound model.
            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel)
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) =>
                {
                    // Each reel stops on its view reel, then waits the free spin stop delay plus
                    // the landing delays for that reel: a 0.1 stop delay with animator delays of
                    // 0.2 and 0.3 waits 0.6 in all.
                    rb
                        .AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
                        .AddDelay(_gameConfig.FreeSpinConfig.SpinStopDelay)
                        .AddDelay(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex)));
                }, BuildType.UntilNextStop)
                .AddWaitSlotStop()
                .Build();
        }
    }
}
