using System.Threading;
using Evtero.Actions.Interval;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Slot.Events.AutoSpinEvents;
using ZALVETIA.Machines.Slot.Events.FooterEvents;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// Adds auto spins to the spin listener: a start of auto spins runs that many spins on the reels game (which counts
    /// them down, each counted one played here, and ends them), the footer is in auto-spin mode while they run, and its
    /// stop ends them. While they run the slot plays the auto spins' win animation, and the regular one again once they end.
    /// On a game state machine the series is counted here: each time it is idle again the next spin is told (as the
    /// reels game tells it) and played, and after the last, or once stopped, their end.
    /// </summary>
    public class AutoSpinGameLogicComponentListener : SpinGameLogicComponentListener, IListener<Start>, IListener<End>,
        IListener<StopAutoSpinPressed>, IListener<CountUpdate>
    {
        protected readonly IStageHolder _stageHolder;
        private AbstractIntervalAction _regularStart;
        private AbstractIntervalAction _regularWins;
        private long _autoSpinsLeft;
        private bool _isAutoSpinning;

        public AutoSpinGameLogicComponentListener(FooterComponent footerComponent) : base(footerComponent)
        {
        }

        public AutoSpinGameLogicComponentListener(FooterComponent footerComponent, IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession, IStageHolder stageHolder)
            : base(footerComponent, gameSession)
        {
            _stageHolder = stageHolder;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (_gameStateMachine != null && _actionPlanBuilder != null)
            {
                CreateRegularSpinAnimation();
            }
        }

        public void Handle(Start message)
        {
            if (_gameStateMachine != null && _actionPlanBuilder != null)
            {
                // The regular spins' start and wins as they stand (the spin animation components' where they set any),
                // put back once the auto spins end.
                _regularStart ??= _gameStateMachine.IdleToMakeRequest.Action;
                _regularWins ??= _gameStateMachine.RegularSpinToIdle.Action;
                CreateAutoSpinAnimation();
            }
            _footerComponent.Footer?.SetAutoSpinMode(true);
            if (!IsOnGameStateMachine)
            {
                _reelsGame?.StartAutoSpin(message.Count);
                return;
            }
            _autoSpinsLeft = message.Count;
            _isAutoSpinning = true;
            if (IsIdle())
            {
                OnIdle(null, null);
            }
        }

        public void Handle(End message)
        {
            _footerComponent.Footer?.SetAutoSpinMode(false);
            if (_gameStateMachine != null && _actionPlanBuilder != null)
            {
                CreateRegularSpinAnimation();
            }
        }

        public void Handle(StopAutoSpinPressed message)
        {
            if (!IsOnGameStateMachine)
            {
                _reelsGame?.StopAutoSpin();
                return;
            }
            _autoSpinsLeft = 0;
            if (IsIdle())
            {
                OnIdle(null, null);
            }
        }

        public override void Subscribe()
        {
            base.Subscribe();
            if (GameStateMachine != null)
            {
                GameStateMachine.Idle.ParamedEntered += OnIdle;
            }
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Idle.ParamedEntered -= OnIdle;
            }
            base.Unsubscribe();
        }

        /// <summary>The state machine is idle during auto spins: the next one is told and played, or they end.</summary>
        private void OnIdle(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
        {
            if (!_isAutoSpinning)
            {
                return;
            }
            if (_autoSpinsLeft > 0)
            {
                MachineEnvironment.EventAggregator.SendMessage(new CountUpdate(_autoSpinsLeft--));
                return;
            }
            _isAutoSpinning = false;
            MachineEnvironment.EventAggregator.SendMessage(new End(_autoSpinsLeft));
        }

        /// <summary>The reels game counted an auto spin: it is played as a pressed spin is.</summary>
        public void Handle(CountUpdate message)
        {
            _ = DoSpinAsync(MachineEnvironment.CancellationTokenSource?.Token ?? CancellationToken.None);
        }

        /// <summary>The auto spins' start and win animations on the state machine's spin transitions.</summary>
        protected virtual void CreateAutoSpinAnimation()
        {
            var config = _reelsGame.GameConfig;
            var sounds = _reelsGame.GameEnvironment.RegularSpinSoundModel;
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(() =>
                _actionPlanBuilder.BuildStartSpinPlan(config.RegularSpinConfig, sounds, config.AnticipationConfig));
            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation(r =>
                _actionPlanBuilder.BuildAutoSpinsLineAnimation(r.WinLines, r.ViewReels, config.FreeSpinConfig, sounds));
        }

        /// <summary>
        /// The regular spins' start, stop and win animations on the state machine's spin transitions: those that stood
        /// before the auto spins, else these where no spin animation component has put any.
        /// </summary>
        protected virtual void CreateRegularSpinAnimation()
        {
            var config = _reelsGame.GameConfig;
            var sounds = _reelsGame.GameEnvironment.RegularSpinSoundModel;
            if (_regularStart != null)
            {
                _gameStateMachine.IdleToMakeRequest.Action = _regularStart;
            }
            else if (_gameStateMachine.IdleToMakeRequest.Action == null)
            {
                _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(() =>
                    _actionPlanBuilder.BuildStartSpinPlan(config.RegularSpinConfig, sounds, config.AnticipationConfig));
            }
            if (_gameStateMachine.MakeRequestToStopRegularSpin.Action == null)
            {
                _gameStateMachine.MakeRequestToStopRegularSpin.SetLazyAnimation(r =>
                    _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, config.AnticipationConfig, config.RegularSpinConfig, sounds));
            }
            if (_regularWins != null)
            {
                _gameStateMachine.RegularSpinToIdle.Action = _regularWins;
            }
            else if (_gameStateMachine.RegularSpinToIdle.Action == null)
            {
                _gameStateMachine.RegularSpinToIdle.SetLazyAnimation(r =>
                    _actionPlanBuilder.BuildRegularLineAnimation(r.WinLines, r.ViewReels, config.RegularSpinConfig, sounds));
            }
        }
    }
}
