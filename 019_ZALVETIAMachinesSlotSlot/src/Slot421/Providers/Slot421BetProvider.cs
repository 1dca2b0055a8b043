/*
 * Tracks the bet value, switching between the bet held by the feature manager and the average bet
 * during started super free spins or during recovery. It takes BetChanged messages from the event
 * aggregator and Entering events from the free-spin, free-spin recovery, end-of-free-spins and
 * idle states; these set or clear _isFreeSpinsStarted and resync the bet. GetBetValue re-evaluates
 * the conditions on each call and caches its result in _currentBet. OnBetChanged fires only from
 * SetCurrentBet and only on an actual change. Dispose detaches both the listener and the state
 * subscriptions.
 */
using System;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.AverageBet;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.FreeSpins;
using Evtero.Fsm;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers
{
    public class Slot421BetProvider : IListener<BetChanged>, ISlot421BetProvider, IDisposable
    {
        private readonly GameFeatureManager _featureManager;
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameModelProvider;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly ICondition _isFreeSpinsRecoverOrFreeSpins;
        private readonly ICondition _isFreeSpinsRecovery;
        private readonly ICondition _isScatterFeature;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICondition _isWheelBonus;
        private readonly ICondition _isWheelBonusRecovery;
        private readonly ICondition _startCondition;
        private readonly IGameStateMachine _stateMachine;
        private readonly IAverageBetDataProvider _averageBetDataProvider;
        /// <summary>
        /// Cached result of the last bet decision. Zero means not yet known, so GetBetValue falls
        /// back to the start-game bet model.
        /// </summary>
        private long _currentBet;
        private BaseState _endOfFreeSpinsState;
        private BaseState _idle;
        private BaseState _freeSpinState;
        /// <summary>
        /// True from entering FreeSpin or FreeSpinRecovery until Idle or EndOfFreeSpins is entered.
        /// While true, BetChanged is ignored and the super free spins branch of GetBetValue can
        /// apply.
        /// </summary>
        private bool _isFreeSpinsStarted;
        private BaseState _freeSpinsRecoveryState;

        public event Action<long> OnBetChanged;

        public Slot421BetProvider(
            GameFeatureManager featureManager,
            IResponseProvider<Slot421MaasStartGameModel> startGameModelProvider,
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            IConditionProvider conditionProvider,
            IEventAggregator eventAggregator,
            IGameStateMachine stateMachine,
            IAverageBetDataProvider averageBetDataProvider)
        {
            _featureManager = featureManager;
            _startGameModelProvider = startGameModelProvider;
            _responseProvider = responseProvider;
            _eventAggregator = eventAggregator;
            _stateMachine = stateMachine;
            _averageBetDataProvider = averageBetDataProvider;

            _isFreeSpinsRecoverOrFreeSpins =
                conditionProvider.GetCondition<ICondition>("IsFreeSpinsRecoveryOrFreeSpins");
            _isScatterFeature = conditionProvider.GetCondition<ICondition>("IsScatterFeature");
            _isWheelBonus = conditionProvider.GetCondition<ICondition>("IsWheelBonusGame");
            _isFreeSpinsRecovery = conditionProvider.GetCondition<ICondition>("IsFreeSpinsRecovery");
            _isWheelBonusRecovery = conditionProvider.GetCondition<ICondition>("IsWheelBonusGameRecovery");
            _startCondition = conditionProvider.GetCondition<ICondition>("OnStartCondition");

            _eventAggregator.AddListener(this);

            // The four named states must exist in the state machine at construction, because their
            // Entering events are subscribed to without a null check.
            SubscribeToStates();
        }

        private void SubscribeToStates()
        {
            _freeSpinState = _stateMachine.GetState<BaseState>("FreeSpin");
            _freeSpinsRecoveryState = _stateMachine.GetState<BaseState>("FreeSpinRecovery");
            _freeSpinsRecoveryState.Entering += FreeSpinsEntering;
            _freeSpinState.Entering += FreeSpinsEntering;

            _endOfFreeSpinsState = _stateMachine.GetState<BaseState>("EndOfFreeSpins");
            // Idle and EndOfFreeSpins share one handler, so leaving a feature by either route
            // resyncs the bet to the feature manager's value.
            _endOfFreeSpinsState.Entering += EndOfFeatureStateEntered;

            _idle = _stateMachine.GetState<BaseState>("Idle");
            _idle.Entering += EndOfFeatureStateEntered;
        }

        public long GetBetValue()
        {
            // Started super free spins outside idle return the average bet as is, with no
            // fallback, so a zero average bet yields a zero bet here.
            if (_isFreeSpinsRecoverOrFreeSpins.IsSatisfied()
                && !IsIdleState()
                && IsSuperFreeSpins()
                && _isFreeSpinsStarted)
            {
                _currentBet = GetAverageBet();
                return _currentBet;
            }

            // In recovery a zero average bet falls back to the start-game bet. Example: average 0
            // and start-game bet 500 returns 500, while average 300 returns 300.
            if (_isFreeSpinsRecovery.IsSatisfied() || _isWheelBonusRecovery.IsSatisfied())
            {
                var averageBet = GetAverageBet();
                _currentBet = averageBet != 0 ? averageBet : _startGameModelProvider.Current.BetModel.Value;
                return _currentBet;
            }

            // Both this and the idle check below sync to the feature manager. SetCurrentBet raises
            // OnBetChanged only when the value differs, so repeating the sync costs no extra
            // event.
            if (_startCondition.IsSatisfied())
            {
                if (_stateMachine?.GetActiveState()?.Id == "Idle")
                {
                    SetCurrentBet(_featureManager.FeatureValue);
                }
            }

            if (IsIdleState())
            {
                SetCurrentBet(_featureManager.FeatureValue);
            }

            // Covers the first call before any sync has set a value.
            if (_currentBet == 0)
            {
                _currentBet = _startGameModelProvider.Current.BetModel.Value;
            }

            return _currentBet;
        }

        /// <summary>
        /// A player bet change is applied only in idle with no scatter or wheel bonus feature
        /// satisfied and no free spins started. A skipped change is picked up when Idle or
        /// EndOfFreeSpins is next entered. A null state machine also skips, because null differs
        /// from "Idle".
        /// </summary>
        public void Handle(BetChanged message)
        {
            if (AnyFeatureAvailable() || _stateMachine?.GetActiveState()?.Id != "Idle" || _isFreeSpinsStarted)
            {
                return;
            }

            SetCurrentBet(_featureManager.FeatureValue);
        }

        /// <summary>
        /// Example: _currentBet 100 and newBet 200 stores 200 and invokes OnBetChanged(200). A
        /// second call with 200 does nothing.
        /// </summary>
        private void SetCurrentBet(long newBet)
        {
            if (_currentBet != newBet)
            {
                _currentBet = newBet;
                OnBetChanged?.Invoke(_currentBet);
            }
        }

        private bool IsSuperFreeSpins()
        {
            // Reads the spin response mode once one exists, otherwise the start-game mode.
            // Recovery before the first spin therefore decides from start-game data.
            return (_responseProvider.Current?.FreeSpinMode ?? _startGameModelProvider.Current.FreeSpinMode)
                   == Slot421FreeSpinModeEnum.SuperFreeSpins;
        }

        private void FreeSpinsEntering()
        {
            _isFreeSpinsStarted = true;
        }

        private void EndOfFeatureStateEntered()
        {
            SetCurrentBet(_featureManager.FeatureValue);
            _isFreeSpinsStarted = false;
        }

        private bool IsIdleState()
        {
            return _stateMachine?.GetActiveState()?.Id == "Idle";
        }

        private bool AnyFeatureAvailable()
        {
            return _isScatterFeature.IsSatisfied() || _isWheelBonus.IsSatisfied();
        }

        /// <summary>
        /// Same fallback order as the average bet data provider, but without its zero result for
        /// finished free spins.
        /// </summary>
        public long GetAverageBet()
        {
            return _responseProvider.Current?.AverageBet ?? _startGameModelProvider.Current.AverageBet;
        }

        public void Dispose()
        {
            _eventAggregator.RemoveListener(this);
            if (_idle != null) _idle.Entering -= EndOfFeatureStateEntered;
            if (_endOfFreeSpinsState != null) _endOfFreeSpinsState.Entering -= EndOfFeatureStateEntered;
            if (_freeSpinState != null) _freeSpinState.Entering -= FreeSpinsEntering;
            if (_freeSpinsRecoveryState != null) _freeSpinsRecoveryState.Entering -= FreeSpinsEntering;
        }
    }
}
