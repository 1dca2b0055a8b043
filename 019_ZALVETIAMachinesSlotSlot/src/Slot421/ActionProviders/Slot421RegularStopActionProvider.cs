/*
 * Builds the action that stops the reels for a regular spin. GetAction first checks that the
 * current stage is still running and that a response with view reels exists; if not, it throws
 * OperationCanceledException. It then passes the state machine's stop response to the landing
 * animators. Next it builds a reel stop sequence through SlotStopActionBuilder: a stop sound, each
 * reel stopped on that reel's symbols from the response, then a wait for all reels. The fade of
 * the slot stop sound is added only for manual spins.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.ActionProviders
{
    public class Slot421RegularStopActionProvider : ISlotActionProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
        private readonly ISlotStateProvider _stateProvider;
        private readonly IStageHolder _stageHolder;
        private readonly IReelSoundModel _soundModel;
        private readonly IReelEngine _reelEngine;

        public Slot421RegularStopActionProvider(
            IReelSoundModel soundModel, 
            IList<ILandingAnimator> landingAnimators, 
            IGameStateMachine<SpinResponse> gameStateMachine, 
            ISlotStateProvider stateProvider, 
            IStageHolder stageHolder,
            IResponseProvider<SpinResponse> responseProvider,
            IReelEngine reelEngine)
        {
            _soundModel = soundModel;
            _landingAnimators = landingAnimators;
            _gameStateMachine = gameStateMachine;
            _stateProvider = stateProvider;
            _stageHolder = stageHolder;
            _responseProvider = responseProvider;
            _reelEngine = reelEngine;
        }

        public AbstractIntervalAction GetAction()
        {
            // Either a cancelled stage or a response without view reels ends the stop step with
            // OperationCanceledException instead of building an action.
            if (_stageHolder.CurrentStage.StageCancellationToken.IsCancellationRequested ||
                _responseProvider.Current?.ViewReels == null)
            {
                throw new OperationCanceledException();
            }

            // Runs before the stop action is built, so the landing animators already have the stop
            // response when the reels land.
            BaseLandingAnimator.ProcessResponse(_gameStateMachine.GetStop<SpinResponse>(), _landingAnimators);

            var builder = BaseGameBuilder();

            // Autospins keep the stop sound without the fade step.
            if (!_stateProvider.IsAutospins)
                builder.AddFadeSlotStopSound();

            return builder.Build();
        }

        private SlotStopActionBuilder BaseGameBuilder()
        {
            return new SlotStopActionBuilder(_reelEngine, _soundModel)
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) =>
                {
                    // The lambda reads Current.ViewReels each time it runs rather than capturing
                    // the reels here; each reel index selects its own column of symbols.
                    rb.AddReelStop(_responseProvider.Current.ViewReels[reelIndex]);
                })
                .AddWaitSlotStop();
        }
    }
}
