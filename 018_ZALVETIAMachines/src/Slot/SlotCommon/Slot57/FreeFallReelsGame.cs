/*
 * Runs the free-fall slot game by attaching animation builders to the transitions of a
 * FreeFallGameStateMachine. CreateGame takes the machine and a FreeFallActionPlanBuilder from the
 * environment and then calls the base CreateGame. CreateGameLogic runs the animation setup
 * methods. Each animation is a lambda, so its plan is built only when its transition fires, from
 * that response's win lines and view reels and the configs and sound models of the game config and
 * environment. DoSkip ends any unfinished respin or free-spin line animation, DoSpin passes
 * straight to the machine, and DoStop does nothing.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Utils;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57.Transitions;
using ReelsEngine;
using MinigameEngine;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57
{
    public class FreeFallReelsGame : BaseReelsGame
    {
        /// <summary>
        /// Set in CreateGame; every animation lambda and DoSkip dereference it.
        /// </summary>
        private FreeFallGameStateMachine<SpinResponse> _gameStateMachine;
        private FreeFallActionPlanBuilder _actionPlanBuilder;
        private readonly IGameConfig _gameConfig;

        public FreeFallReelsGame(IGameConfig gameConfig) : base(gameConfig, 0)
        {
            _gameConfig = gameConfig;
        }
        protected override void CreateGame(GameEnvironment environment)
        {
            // Both fields are assigned before base.CreateGame runs, so anything the base calls
            // from there already sees them set.
            _gameStateMachine = environment.GetGameStateMachine<FreeFallGameStateMachine<SpinResponse>>();   
            _actionPlanBuilder = environment.GetActionPlanBuilder<FreeFallActionPlanBuilder>();
            base.CreateGame(environment);
        }
        public override void StartGame(GameEnvironment environment, StartGameResponse startGameResp)
        {
            // Starting the game only builds it through CreateGame, which fetches the machine and
            // builder again from the given environment.
            CreateGame(environment);
        }

        protected override void CreateGameLogic()
        {
            CreateRegularSpinAnimation();
            CreateAutoSpinAnimation();
            CreateFreeSpinAnimation();
            CreateReSpinAnimation();
        }

        protected override void CreateReSpinAnimation()
        {
            // Free-spin wins that lead to a respin are drawn with the free-spin config but the
            // regular-spin sound model, the same setup StopToReSpin uses below.
            _gameStateMachine.FreeSpinToRespin.SetLazyAnimation(r =>
                _actionPlanBuilder.BuildFreeSpinsLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, GameEnvironment.RegularSpinSoundModel));

            _gameStateMachine.StopToReSpin.SetLazyAnimation(r =>
                 _actionPlanBuilder.BuildFreeSpinsLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, GameEnvironment.RegularSpinSoundModel));
      
            // Compares the response before this respin (Respin.PreviousResponse) with the new one,
            // passing both sets of win lines and reels plus the collapsing win and the total bet,
            // for example 20 lines at a bet value of 5 gives 100. This needs
            // Respin.PreviousResponse to be non-null whenever RespinToStop fires.
            _gameStateMachine.RespinToStop.SetLazyAnimation(r =>
              _actionPlanBuilder.BuildBangAnimation(_gameStateMachine.Respin.PreviousResponse.WinLines, r.WinLines, _gameStateMachine.Respin.PreviousResponse.ViewReels, r.ViewReels, _gameConfig.FreeSpinConfig,GameEnvironment.RegularSpinSoundModel, r.CollapsingWinAmount, r.LinesCount * r.Bet.Value));
        }

        /// <summary>
        /// No autospin animations are set for this game.
        /// </summary>
        protected override void CreateAutoSpinAnimation()
        {            
        }

        protected override void CreateRegularSpinAnimation()
        {
            // Takes no response, because the spin-start plan is built before any server response
            // exists.
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(() =>
                _actionPlanBuilder.BuildStartSpinPlan(_gameConfig.RegularSpinConfig, GameEnvironment.RegularSpinSoundModel, _gameConfig.AnticipationConfig));

            // Once the response arrives, its view reels decide which anticipation effects play
            // while the reels stop.
            _gameStateMachine.MakeRequestToStopRegularSpin.SetLazyAnimation(r =>
                _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.RegularSpinConfig, GameEnvironment.RegularSpinSoundModel));

            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation(r =>
                _actionPlanBuilder.BuildRegularLineAnimation(r.WinLines, r.ViewReels, _gameConfig.RegularSpinConfig, GameEnvironment.RegularSpinSoundModel));

            // A regular spin that goes into a respin shows the same win-line animation as one that
            // returns to idle.
            _gameStateMachine.RegularSpinToRespin.SetLazyAnimation(r =>
                _actionPlanBuilder.BuildRegularLineAnimation(r.WinLines, r.ViewReels, _gameConfig.RegularSpinConfig, GameEnvironment.RegularSpinSoundModel));
        }

        protected override void CreateFreeSpinAnimation()
        {
            _gameStateMachine.FreeSpinToMakeRequest.SetLazyAnimation(() =>
                _actionPlanBuilder.BuildStartSpinPlan(_gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel, _gameConfig.AnticipationConfig));

            _gameStateMachine.MakeRequestToStopFreeSpin.SetLazyAnimation(r =>
               _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel));

            _gameStateMachine.MakeRequestToStopScatter.SetLazyAnimation(r =>
                _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel));

            _gameStateMachine.StopToScatter.SetLazyAnimation(r =>
                _actionPlanBuilder.BuildScatterLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, _gameConfig.AnticipationConfig, GameEnvironment.RegularSpinSoundModel));

            _gameStateMachine.StopToFreeSpin.SetLazyAnimation(r =>
                _actionPlanBuilder.BuildFreeSpinsLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel));

            _gameStateMachine.StopToEndFreeSpin.SetLazyAnimation(r =>
                _actionPlanBuilder.BuildFreeSpinsLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel));

            // Clears the drawable win lines on entering EndOfFreeSpins, so lines from the last
            // free spin stay off screen afterwards.
            _gameStateMachine.EndOfFreeSpins.EnterAction = new FuncIntervalAction(delegate {
                GameEnvironment.LineRenderObject.DrawableLines.Clear();
            }, true);
            _gameStateMachine.StopToBeginFreeSpin.SetLazyAnimation(r =>
                _actionPlanBuilder.BuildScatterLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, _gameConfig.AnticipationConfig, GameEnvironment.RegularSpinSoundModel));
            
            _gameStateMachine.MakeRequestToStopBeginFreeSpin.SetLazyAnimation(r =>
                _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel));

            // Free spins started from a bonus use the same scatter animation as those started from
            // Stop.
            _gameStateMachine.BonusToBeginFreeSpin.SetLazyAnimation(r =>
                _actionPlanBuilder.BuildScatterLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, _gameConfig.AnticipationConfig, GameEnvironment.RegularSpinSoundModel));
            
            // Entering FreeSpinRecovery resumes the state machine through ResetStateMachine.
            _gameStateMachine.FreeSpinRecovery.ParamedEntered += ResetStateMachine;
        }

        /// <summary>
        /// Both responses are ignored; the handler only calls Resume on the machine.
        /// </summary>
        private void ResetStateMachine(SpinResponse current, SpinResponse previous)
        {
            _gameStateMachine.Resume();
        }

        /// <summary>
        /// Each check skips transitions whose animation has not been built yet (null) or has
        /// already finished, so only running animations are ended.
        /// </summary>
        public void DoSkip()
        {
            if(_gameStateMachine.RegularSpinToRespin.Action != null && !_gameStateMachine.RegularSpinToRespin.Action.IsDone)
                _gameStateMachine.RegularSpinToRespin.Action.End();
            if (_gameStateMachine.FreeSpinToRespin.Action != null && !_gameStateMachine.FreeSpinToRespin.Action.IsDone)
                    _gameStateMachine.FreeSpinToRespin.Action.End();
            if (_gameStateMachine.StopToFreeSpin.Action != null && !_gameStateMachine.StopToFreeSpin.Action.IsDone)
                _gameStateMachine.StopToFreeSpin.Action.End();
            if (_gameStateMachine.FreeSpinToRespin.Action != null && !_gameStateMachine.FreeSpinToRespin.Action.IsDone)
                _gameStateMachine.FreeSpinToRespin.Action.End();
            if (_gameStateMachine.StopToReSpin.Action != null && !_gameStateMachine.StopToReSpin.Action.IsDone)
                _gameStateMachine.StopToReSpin.Action.End();
        }

        public override void DoSpin()
        {
            _gameStateMachine.DoSpin();
        }

        public override void DoStop()
        {
            //manual stop is always disabled for collapsing games
        }
    }
}
