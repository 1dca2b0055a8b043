using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Actions.Interval;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Rules;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine
{
    /// <summary>
    /// The machine's generic game state machine (the one its modules make, a MAAS machine's) joined to the slot
    /// game, whose reels game plays the reels: started from the start's spin once the game has started, it is
    /// the slot game's spin requestor (a spin goes from its idle through its request, the machine's own, to its
    /// stop, and the stop's response is the reels game's), and the reels' stop hands it back to idle. A spin the
    /// machine asks for itself (a re-spin) was stopped by its workers on its way into the stop, so it goes on at once.
    /// A machine whose modules bind workers to its spin's start (Idle or FreeSpin to MakeRequest) or to its way into
    /// the stop plays those reels itself: the reels game's start, or its stop, then plays nothing.
    /// </summary>
    public class GenericGameStateMachineComponent : SlotComponent, ISpinRequestor<SpinResponse>, Slots.Common.IListener<ZALVETIA.Machines.Slot.Events.SlotEvents.Win>
    {
        private readonly IGameStateMachine<SpinResponse> _stateMachine;
        private readonly IStateMachineTransitionHolder _transitions;
        private readonly List<(AbstractTransition Transition, Action<Event> Played)> _intoStop = new List<(AbstractTransition, Action<Event>)>();
        private ReelsEngine.BaseGame.BaseReelsGame _reelsGame;
        private TaskCompletionSource<SpinResponse> _answered;
        private bool _stopPlayed;
        private bool _freeSpinAsked;
        private double _freeSpinsWon;
        private long _freeSpinsTold;
        private long _coinsAtBonus;
        private SpinResponse _responseAtBonus;

        public GenericGameStateMachineComponent(IGameStateMachine<SpinResponse> stateMachine, IStateMachineTransitionHolder transitions)
        {
            _stateMachine = stateMachine;
            _transitions = transitions;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _reelsGame.OnSlotStop += OnSlotStop;
            MachineEnvironment.EventAggregator.AddListener(this);
            _stateMachine.GetStop().Entered += OnStop;
            foreach (var bonus in new[] { "Bonus", "BonusRecovery" }.Where(_stateMachine.HasState))
            {
                _stateMachine.GetState<BaseState>(bonus).Entered += OnBonusStart;
                _stateMachine.GetState<BaseState>(bonus).Exited += OnBonusEnd;
            }
            foreach (var transition in _transitions.Transitions.OfType<AbstractTransition>().Where(t => t.TargetState == _stateMachine.GetStop()))
            {
                Action<Event> played = e => _stopPlayed = transition.Action != null;
                transition.Triggered += played;
                _intoStop.Add((transition, played));
            }
        }

        public override void Unsubscribe()
        {
            _reelsGame.OnSlotStop -= OnSlotStop;
            MachineEnvironment.EventAggregator.RemoveListener(this);
            _stateMachine.GetStop().Entered -= OnStop;
            foreach (var bonus in new[] { "Bonus", "BonusRecovery" }.Where(_stateMachine.HasState))
            {
                _stateMachine.GetState<BaseState>(bonus).Entered -= OnBonusStart;
                _stateMachine.GetState<BaseState>(bonus).Exited -= OnBonusEnd;
            }
            _stateMachine.GetState<BaseState>("Idle").Entered -= OnIdle;
            if (_reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequestToStoppingNextProcess.Triggered -= OnReelsStopping;
            }
            foreach (var (transition, played) in _intoStop)
            {
                transition.Triggered -= played;
            }
            _intoStop.Clear();
            base.Unsubscribe();
        }

        /// <summary>
        /// The start's spin (the core's response, as the machines' converters make it). The reels game's start and
        /// stop stand once it has started; the machine's workers are read as each spin plays (bound as its
        /// components initialize).
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            var logic = _reelsGame.GameLogic;
            PlayUnlessBound(logic.IdleToMakeRequest, _stateMachine.GetTransition<IdleToMakeRequest>("Idle", "MakeRequest"));
            // The machine plays its free spins itself (its stop's spin reposted): their reels start on its own way to the request,
            // by its worker where it binds one (joined before), else as the slot's free spin animation starts them.
            var freeSpinStart = _stateMachine.GetTransition<FreeSpinToMakeRequest>("FreeSpin", "MakeRequest");
            freeSpinStart.Action ??= new LazyAction(() => GameStateMachine.FreeSpinToMakeRequest.Action);
            PlayUnlessBound(logic.FreeSpinToMakeRequest, freeSpinStart);
            freeSpinStart.Triggered += e => _freeSpinAsked = true;
            logic.MakeRequestToStoppingNextProcess.Triggered += OnReelsStopping;
            // The rounds the machine plays itself after the reels game's stop (its re-spins, its free spins, its bonus) leave the reels game
            // where its stop led it by the answer, or the free spins' recovery where the start led it; it goes back to its idle as the
            // machine comes to its own.
            foreach (var state in new[] { logic.StartReSpin, logic.ReSpin, logic.LastReSpin, logic.StartFreeSpin, logic.FreeSpin, logic.FreeSpinRecovery, logic.Bonus })
            {
                _ = new RuleTransition(logic.Idle, state) { Id = state.Id + "ToIdle", Rule = new ParameterRule<string>(ReelsStates.Idle) };
            }
            _stateMachine.GetState<BaseState>("Idle").Entered += OnIdle;
            var start = (SpinResponse)MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse;
            _freeSpinsWon = start?.FreeSpinsAmount ?? 0;
            // (free spins recovered at the start: the win of those played before it is in the start's balance, as if told here)
            _freeSpinsTold = (long)_freeSpinsWon;
        }

        /// <summary>
        /// Starts the machine from the start's spin, once the game's components are ready (a free spins' recovery at the start
        /// moves 421's prize bar's carts, which it makes as it initializes); a bonus the start tells not completed (450's and 421's
        /// wheel left open) is the start spin's, which the machine recovers.
        /// </summary>
        public void Start()
        {
            var start = MachineEnvironment.ResponseWrapper.REStartGameResponse;
            start.SpinResponse.IsBonus |= start.HasBonus;
            _stateMachine.DoStart((SpinResponse)start.SpinResponse);
        }

        public Task<SpinResponse> DoRequest()
        {
            var answered = _answered = new TaskCompletionSource<SpinResponse>();
            _stateMachine.DoSpin();
            return answered.Task;
        }

        /// <summary>
        /// The reels game's spin is answered on the stop (entered again after the player's stop, while its reels
        /// still stop); a spin the machine asked for itself goes on from it at once. A free spin it asked for itself stops
        /// no reels game, whose stop tells a spin's win to the slot: its win is told here (also one that starts re-spins,
        /// whose round tells the re-spins' win as it ends): the rise of the free spins' win so far (FreeSpinsAmount, as the machines'
        /// answers give it; 451's free spin's WinAmount is that total) since the last answer, or the start's.
        /// </summary>
        private void OnStop()
        {
            var (response, freeSpin) = (_stateMachine.GetStop().CurrentResponse, _freeSpinAsked);
            var won = (long)(response.FreeSpinsAmount - _freeSpinsWon);
            (_freeSpinAsked, _freeSpinsWon) = (false, response.FreeSpinsAmount);
            if (_answered != null)
            {
                _answered.TrySetResult(response);
            }
            else
            {
                if (freeSpin)
                {
                    _freeSpinsTold += won;
                    MachineEnvironment.EventAggregator.SendMessageAsync(new ZALVETIA.Machines.Slot.Events.SlotEvents.Win(won, response.FreeSpinsAmount));
                }
                _stateMachine.Resume();
            }
        }

        /// <summary>
        /// A bonus the machine plays itself (450's wheel, its answers asked outside its stop), or recovers at a start, stops no reels game either: its win is
        /// told as it ends, the rise of the win so far (FreeSpinsAmount, the wheel answers' accumulated win) since the spin that began it,
        /// less what the machine's own workers paid into the session during it (421's footer worker pays its wheel's win), and its
        /// last answer's own win where that win rose not since the answer before it (450's wheel answer pays a jackpot in its win,
        /// beside its accumulated coins: alone, or after coin wedges that spun the wheel again).
        /// </summary>
        private void OnBonusStart() => (_coinsAtBonus, _responseAtBonus) = (MachineEnvironment.GameSession.CurrentCoins, _stateMachine.GetResponseState("Bonus").CurrentResponse);

        private void OnBonusEnd()
        {
            var bonus = _stateMachine.GetResponseState("Bonus");
            var response = bonus.CurrentResponse;
            var risen = (long)(response.FreeSpinsAmount - _freeSpinsWon);
            var own = response != _responseAtBonus && response.FreeSpinsAmount == bonus.PreviousResponse?.FreeSpinsAmount ? response.WinAmount : 0;
            var won = risen + own - (MachineEnvironment.GameSession.CurrentCoins - _coinsAtBonus);
            _freeSpinsWon = response.FreeSpinsAmount;
            if (won != 0)
                MachineEnvironment.EventAggregator.SendMessageAsync(new ZALVETIA.Machines.Slot.Events.SlotEvents.Win(won, response.FreeSpinsAmount));
        }

        /// <summary>The reels game's start plays only where the machine binds no worker to its own.</summary>
        private static void PlayUnlessBound(AbstractTransition reelsStart, AbstractTransition machineStart)
        {
            var start = reelsStart.Action;
            reelsStart.Action = new LazyAction(() => machineStart.Action == null ? start : null);
        }

        /// <summary>The reels the machine's workers stopped on the way into its stop are not stopped again.</summary>
        private void OnReelsStopping(Event e)
        {
            if (_stopPlayed)
            {
                _reelsGame.GameLogic.Stopping.EnterAction = new EmptyIntervalAction(0);
            }
        }

        /// <summary>
        /// A machine whose own end of free spins tells their whole win (442's end worker) has it paid so: the wins
        /// its free spins told here, spin by spin, are taken out of the slot's coins again, so that the free spins pay once.
        /// </summary>
        public void Handle(ZALVETIA.Machines.Slot.Events.SlotEvents.Win message)
        {
            if (_freeSpinsTold != 0 && _stateMachine.ActiveStateIs("EndOfFreeSpins"))
            {
                MachineEnvironment.EventAggregator.SendMessage(new ZALVETIA.Machines.Slot.Events.SlotEvents.UpdateUserBalance(-_freeSpinsTold));
                _freeSpinsTold = 0;
            }
        }

        private void OnIdle()
        {
            _freeSpinsTold = 0;
            var logic = _reelsGame.GameLogic;
            if (new[] { logic.StartReSpin, logic.ReSpin, logic.LastReSpin, logic.StartFreeSpin, logic.FreeSpin, logic.FreeSpinRecovery, logic.Bonus }.Any(state => logic.ActiveStateIs(state.Id)))
            {
                // (the free spins the machine played are over: the reels game's last answer, the one that began them, tells none
                // left, as the reels game's own end of free spins clears it, so that its next spin plays no end of free spins)
                if (_reelsGame.CurrentResponse != null)
                {
                    _reelsGame.CurrentResponse.CurrentFreeSpins = 0;
                }
                logic.GoTo(ReelsStates.Idle);
            }
        }

        private void OnSlotStop()
        {
            _answered = null;
            _stateMachine.Resume();
        }
    }
}
