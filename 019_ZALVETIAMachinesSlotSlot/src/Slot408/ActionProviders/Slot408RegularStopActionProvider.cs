/*
 * Builds the action that stops the reels on the current spin response's symbols. After checking
 * that the stage is still live and a response exists, it lets the landing animators see the stop
 * result and then picks a fast-spin or base-game stop builder. The base-game builder wraps each
 * reel stop with anticipation start, jackpot panel anticipation, conditional delays and
 * anticipation stop, while the fast-spin builder only stops each reel. A fading stop sound is
 * added only for manual spins.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot408.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot408.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot408.Providers;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using Evtero.Actions.Interval;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.ActionProviders
{
    public partial class Slot408RegularStopActionProvider : ISlotActionProvider
    {
        /// <summary>
        /// Extra delay after a reel that lands showing a scatter icon, in the units AddDelayIf
        /// expects.
        /// </summary>
        private const int ReelDelay = 300;
        
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
        private readonly IReelSoundModel _soundModel;
        private readonly Slot408IconsConfig _iconsConfig;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly IAnticipationProvider _anticipationProvider;
        private readonly ISlotStateProvider _stateProvider;
        private readonly IStageHolder _stageHolder;
        private readonly ISocialJackpotItemAnticipationController _socialJackpotController;
        private readonly ISlot408EngineProvider _engineProvider;
        private readonly ICondition _isJackpotAnticipation;
        private readonly ICondition _isFastSpin;
        /// <summary>
        /// Zero-based reel index, so the fifth reel. It is the only reel held for the anticipation
        /// duration before it stops.
        /// </summary>
        private const int AnticipationReelIndex = 4;

        public Slot408RegularStopActionProvider(IReelSoundModel soundModel,
            IList<ILandingAnimator> landingAnimators,
            IGameStateMachine<SpinResponse> gameStateMachine,
            ISlotStateProvider stateProvider,
            IStageHolder stageHolder,
            IResponseProvider<SpinResponse> responseProvider,
            Slot408IconsConfig iconsConfig,
            IAnticipationConfig anticipationConfig,
            IAnticipationProvider anticipationProvider,
            ISocialJackpotItemAnticipationController socialJackpotController,
            IConditionProvider conditionProvider, ISlot408EngineProvider engineProvider)
        {
            _soundModel = soundModel;
            _landingAnimators = landingAnimators;
            _gameStateMachine = gameStateMachine;
            _stateProvider = stateProvider;
            _stageHolder = stageHolder;
            _responseProvider = responseProvider;
            _iconsConfig = iconsConfig;
            _anticipationConfig = anticipationConfig;
            _anticipationProvider = anticipationProvider;
            _socialJackpotController = socialJackpotController;
            _engineProvider = engineProvider;
            // Conditions are resolved once at construction. Their IsSatisfied results are queried
            // later, so they reflect the state at that time.
            _isJackpotAnticipation = conditionProvider.GetCondition<ICondition>(Slot408ConditionConstants.IsJackpotAnticipation);
            _isFastSpin = conditionProvider.GetCondition<ICondition>("IsFastSpinEnabled");
        }

        public AbstractIntervalAction GetAction()
        {
            // Throws OperationCanceledException instead of building an action when the stage is
            // cancelled or there is no current response or no view reels. The null-conditional
            // covers a null Current.
            if (_stageHolder.CurrentStage.StageCancellationToken.IsCancellationRequested || _responseProvider.Current?.ViewReels == null)
                throw new System.OperationCanceledException();
            
            // The landing animators receive the stop result before any reel stop action is built.
            BaseLandingAnimator.ProcessResponse<SpinResponse>(_gameStateMachine.GetStop(), _landingAnimators);
            
            var builder = _isFastSpin.IsSatisfied()
                ? FastSpinBuilder(_engineProvider.GetEngine())
                : BaseGameBuilder(_engineProvider.GetEngine());

            // Autospin and free-spin sequences stop without the fading stop sound.
            if (!_stateProvider.IsAutospins && !_stateProvider.IsFreespins)
                builder.AddFadeSlotStopSound();

            return builder.Build();
        }

        private SlotStopActionBuilder FastSpinBuilder(IReelEngine reelEngine)
        {
            // The builder runs as FastSpin while the per-reel actions use BaseGame. Each reel
            // simply stops on its column from the current view reels, with no anticipation or
            // delay.
            return new SlotStopActionBuilder(reelEngine, _soundModel, BuildType.FastSpin)
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) =>
                {
                    rb.AddReelStop(_responseProvider.Current.ViewReels[reelIndex]);
                }, BuildType.BaseGame)
                .AddWaitSlotStop();
        }

        private SlotStopActionBuilder BaseGameBuilder(IReelEngine reelEngine)
        {
            return new SlotStopActionBuilder(reelEngine, _soundModel, BuildType.BaseGame)
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) =>
                {
                    // Per reel, in order: start anticipation tied to the stage token, then start
                    // the jackpot panel anticipation. Next, hold for the anticipation duration,
                    // but only on reel 4 and only when it has anticipation. Then stop on the view
                    // symbols and wait ReelDelay if the column shows a scatter. Finally, stop
                    // every anticipation and the jackpot panel anticipation. The conditions are
                    // passed as delegates, not precomputed values.
                    rb.AddStartAnticipation(_anticipationProvider, _stageHolder.CurrentStage.StageCancellationToken)
                        .AddCustom(GetJackpotPanelAnticipationAction(reelIndex))
                        .AddDelayIf(_anticipationConfig.Duration, () => _anticipationProvider.HasAnticipation(reelIndex) && reelIndex == AnticipationReelIndex)
                        .AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
                        .AddDelayIf(ReelDelay, () => DelayCondition(reelIndex))
                        .AddStopAllAnticipations()
                        .AddCustom(StopJackpotPanelAnticipationAction());
                }, BuildType.BaseGame)
                .AddWaitSlotStop();
        }

        /// <summary>
        /// True when any symbol in the reel's view column is a configured scatter. For a column [3,
        /// 5, 8] with scatter icons containing 8, the reel gets the ReelDelay pause.
        /// </summary>
        private bool DelayCondition(int reelIndex) =>
            _responseProvider.Current.ViewReels[reelIndex].Any(i => _iconsConfig.ScatterIcons.Contains(i));
    }
}
