/*
 * Builds the action that stops a regular spin reel by reel. GetAction creates a SlotActionBuilder
 * over all reel engines with the current config's regular spin settings and first adds a step that
 * stops the looped start-spin sound. It then lets the overload add the per-reel stop steps and
 * builds the result. For each reel the steps are: start anticipation, play the character's
 * anticipation animation if that reel anticipates, optional anticipation and stop delays, stop the
 * reel on its view-reel symbols, an optional landing delay, then stop all anticipations.
 */
using Evtero.Actions.Interval;
using Evtero.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.Scene.Reel;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Character;
using Slots.Common.StagesBase;
using Slots.Common.Utils;
using IAnticipationConfig = ZALVETIA.Machines.Shared.Slot.Anticipation.Config.IAnticipationConfig;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.ActionProviders
{
    public class Slot450StopRegularSpinActionProvider : ISlotActionProvider
    {
        private readonly ICondition _isFreeSpins;

        private readonly IReelSoundModel _soundModel;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly IAnticipationProvider _anticipationProvider;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly IStageHolder _stageHolder;
        private readonly Slot450ParamsConfig _paramsConfig;
        private readonly IMultiGameConfig _multiGameConfig;
        private readonly ISlotStateProvider _slotStateProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
        private readonly Slot450CharacterController _characterController;
        private readonly Slot450MainConfig _config;

        public Slot450StopRegularSpinActionProvider(
            IReelSoundModel soundModel, 
            IMultiReelEngine multiReelEngine,
            IResponseProvider<SpinResponse> responseProvider, 
            IList<ILandingAnimator> landingAnimators, 
            IAnticipationProvider anticipationProvider, 
            IStageHolder stageHolder,
            IAnticipationConfig anticipationConfig, 
            Slot450ParamsConfig paramsConfig,
            IMultiGameConfig multiGameConfig, 
            ISlotStateProvider slotStateProvider,
            ISlotFastSpinConditionProvider fastSpinConditionProvider,
            Slot450CharacterController characterController,
            IConditionProvider conditionProvider, Slot450MainConfig config)
        {
            _soundModel = soundModel; 
            _multiReelEngine = multiReelEngine;
            _responseProvider = responseProvider; 
            _landingAnimators = landingAnimators;
            _anticipationProvider = anticipationProvider; 
            _stageHolder = stageHolder;
            _anticipationConfig = anticipationConfig; 
            _paramsConfig = paramsConfig;
            _multiGameConfig = multiGameConfig; 
            _slotStateProvider = slotStateProvider;
            _fastSpinConditionProvider = fastSpinConditionProvider;
            _characterController = characterController;
            _config = config;

            _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
        }

        public AbstractIntervalAction GetAction()
        {
            return BaseGameBuilder();
        }

        /// <summary>
        /// True only when fast spin is off. It is the condition of every delay, so fast spin
        /// removes all waits while keeping the stop steps themselves.
        /// </summary>
        private bool RegularStopDelay()
        {
            return !_fastSpinConditionProvider.IsFastSpinEnabled();
        }

        /// <summary>
        /// Adds the per-reel stop sequence to the given builder, with spinConfig supplying
        /// SpinStopDelay.
        /// </summary>
        protected void BaseGameBuilder(ISlotActionBuilder<SingleReelStopActionBuilder> builder,
            String stopSound, ISpinConfig spinConfig)
        {
            // The landing delay is the sum of GetDelayForReel(0, reelIndex + 1) across all landing
            // animators, which passes a one-based reel number. For reel index 1 and two animators
            // returning 200 and 300, the wait is 500. The anticipation delay needs both
            // anticipation on that reel and fast spin off.
            builder
                .AddReelsStop(( rb, reelIndex ) =>
                {
                    // The current stage's cancellation token is passed to the anticipation start,
                    // tying it to that stage. The view reels come from whatever spin response is
                    // current when this callback runs.
                    rb.AddStartAnticipation(_anticipationProvider, _stageHolder.CurrentStage.StageCancellationToken)
                        .AddCustomIf(new FuncIntervalAction(() =>
                        {
                            // Added through AddCustomIf, so the character animation runs only for
                            // reels the anticipation provider reports as anticipating.
                            _characterController.StartAnticipationAnimation();
                        }), () =>  _anticipationProvider.HasAnticipation(reelIndex))
                        .AddDelayIf(_anticipationConfig.Duration, () => _anticipationProvider.HasAnticipation(reelIndex) && RegularStopDelay())
                        .AddDelayIf(spinConfig.SpinStopDelay, RegularStopDelay)
                        .AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
                        .AddDelayIf(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex + 1)), RegularStopDelay)
                        .AddStopAllAnticipations();
                    
                });
        }

        protected AbstractIntervalAction BaseGameBuilder()
        {
            // Settings come from CurrentConfig at build time, so a config switch affects only
            // actions built afterwards. Engines are cast to IReelStop for the stop steps.
            var slotActionBuilder = new SlotActionBuilder(
                    _multiGameConfig.CurrentConfig.RegularSpinConfig,
                    _multiReelEngine.ReelEngines.Select(reel => (IReelStop)reel).ToArray(),
                    _soundModel, _multiReelEngine)
                .AddCustom(new StopSoundLoopedAction(_soundModel.GetStartSpinSound()));

            // The same RegularSpinConfig is passed on, so per-reel stop delays match the builder's
            // config.
            BaseGameBuilder(slotActionBuilder, _soundModel.GetStopSpinSound(), _multiGameConfig.CurrentConfig.RegularSpinConfig);

            return slotActionBuilder.Build();
        }
    }
}
