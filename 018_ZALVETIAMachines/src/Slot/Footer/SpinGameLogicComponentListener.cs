using System.Threading;
using System.Threading.Tasks;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// Plays the footer's spin, stop and max-lines buttons on the slot: a spin pressed while the slot is idle takes the
    /// total bet from the balance (when the player can pay it) and starts the reels; stop stops them; max lines sets
    /// every line at the highest bet and spins. A slot on a game state machine spins and stops through it (which asks
    /// for the spin, plays the animations on its transitions and is idle again once they end); another on its reels game.
    /// </summary>
    public class SpinGameLogicComponentListener : SlotComponent, IListener<SpinPressed>, IListener<StopPressed>,
        IListener<MaxLinesPressed>, IListener<LinesSetPressed>
    {
        protected readonly FooterComponent _footerComponent;
        private readonly IGameSession _gameSession;
        protected BaseReelsGame _reelsGame;
        protected ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse> _gameStateMachine;
        protected BaseActionPlanBuilder _actionPlanBuilder;

        public SpinGameLogicComponentListener(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }

        public SpinGameLogicComponentListener(FooterComponent footerComponent, IGameSession gameSession)
            : this(footerComponent)
        {
            _gameSession = gameSession;
        }

        protected IGameSession GameSession => _gameSession ?? MachineEnvironment.GameSession;

        protected GameFeatureManager GameFeatureManager => MachineEnvironment.BetManager;

        /// <summary>
        /// Whether the slot plays on its game state machine: the slot game starts it unless the machine's generic state
        /// machine asks for the spins (a MAAS machine's, on the reels game).
        /// </summary>
        protected bool IsOnGameStateMachine => _gameStateMachine?.GetActiveState() != null;

        /// <summary>Whether the player may change the bet (and so pays each spin's bet here).</summary>
        protected virtual bool IsAllowedToChangeBet => true;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine = GameStateMachine;
            _actionPlanBuilder = MachineEnvironment.GetActionPlanBuilder<BaseActionPlanBuilder>();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        public virtual void Handle(SpinPressed message)
        {
            _ = OnSpinAsync(MachineEnvironment.CancellationTokenSource?.Token ?? CancellationToken.None);
        }

        public virtual void Handle(StopPressed message)
        {
            if (IsOnGameStateMachine)
                _gameStateMachine.DoStop();
            else
                _reelsGame?.DoStop();
        }

        public virtual void Handle(MaxLinesPressed message)
        {
            if (!IsIdle() || GameFeatureManager == null)
            {
                return;
            }
            GameFeatureManager.SetMaxLines();
            GameFeatureManager.SetMaxFeature();
            GameFeatureManager.FixFeature();
            MachineEnvironment.EventAggregator.SendMessage(new Events.BetEvents.BetChanged(
                GameFeatureManager.FeatureValue, GameFeatureManager.TotalFeatureValue));
            Handle(new SpinPressed());
        }

        /// <summary>A line button pressed while the slot is idle plays that many lines.</summary>
        public virtual void Handle(LinesSetPressed message)
        {
            if (!IsIdle() || GameFeatureManager == null)
            {
                return;
            }
            GameFeatureManager.SetLinesCount(message.Count);
            MachineEnvironment.EventAggregator.SendMessage(new Events.BetEvents.LinesChanged(
                GameFeatureManager.LinesCount, GameFeatureManager.TotalFeatureValue));
        }

        /// <summary>A spin is asked for: it runs only while the slot is idle.</summary>
        protected virtual async Task OnSpinAsync(CancellationToken token)
        {
            if (IsIdle())
            {
                await DoSpinAsync(token);
            }
        }

        /// <summary>Pays the bet (when the player may change it and can pay it) and starts the reels.</summary>
        protected virtual async Task DoSpinAsync(CancellationToken token)
        {
            if (IsAllowedToChangeBet)
            {
                if (!await IsBalanceEnoughAsync(token, true))
                    return;
                GameSession.AddToCoinsFromSlot(-GameFeatureManager.TotalFeatureValue);
            }

            if (IsOnGameStateMachine)
                _gameStateMachine.DoSpin();
            else
                _reelsGame?.DoSpin();
        }

        /// <summary>
        /// Whether the player can pay the total bet; when not, the out-of-coins popup opens (as the feature blast's
        /// does) and the bet is checked again once it closes, the coins the player may have got counted.
        /// </summary>
        protected virtual async Task<bool> IsBalanceEnoughAsync(CancellationToken token, bool takeBet)
        {
            if (token.IsCancellationRequested || GameFeatureManager == null)
                return false;
            if (GameFeatureManager.ValidateBet())
                return true;

            var popupAwaiter = new Awaiter();
            popupAwaiter.AddRef();
            MachineEnvironment.EventAggregator.SendMessage(new SlotEvents.OutOfCoinsPopup(popupAwaiter));
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
            await popupAwaiter;
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsClosed>();
            return !token.IsCancellationRequested && GameFeatureManager.ValidateBet();
        }

        protected bool IsIdle()
        {
            if (IsOnGameStateMachine)
                return _gameStateMachine.ActiveStateIs(_gameStateMachine.Idle.Id);
            return _reelsGame?.GameLogic == null || ReelsStates.ActiveStateIs(_reelsGame.GameLogic, ReelsStates.Idle);
        }
    }
}
