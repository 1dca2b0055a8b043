/*
 * Keeps the machine's current bet and raises OnBetChanged whenever it takes a new value.
 * UpdateBetIfNeeded picks the first bet while none is set and re-evaluates it afterwards.
 * BetChanged messages also re-evaluate it, except while a free-spins start or a super wheel
 * trigger is satisfied. During super free-spins recovery, super wheel recovery or a super wheel
 * trigger the bet follows the average bet. Otherwise it follows the feature manager's value, and
 * either source falls back to the start-game bet when it yields zero.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using Slots.Common;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers
{
    public class Slot450BetProvider : IListener<BetChanged>, ISlot450BetProvider
    {
        /// <summary>
        /// Zero means no bet has been chosen yet; UpdateBetIfNeeded relies on this to take the
        /// initialization path.
        /// </summary>
        private long _currentBet;

        private readonly ICondition _isSuperFreeSpinsRecovery;
        private readonly ICondition _isSuperWheelRecovery;
        private readonly ICondition _isFreeSpinStart;
        private readonly ICondition _isSuperWheelTrigger;

        private readonly IResponseProvider<Slot450MaasStartGameModel> _startGameResponseProvider;
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly GameFeatureManager _featureManager;

        public event Action<long> OnBetChanged;
        
        public Slot450BetProvider(IResponseProvider<Slot450MaasStartGameModel> startGameResponseProvider,
            IResponseProvider<Slot450MaasSpinModel> responseProvider, GameFeatureManager featureManager,
            IConditionProvider conditionProvider)
        {
            _startGameResponseProvider = startGameResponseProvider;
            _responseProvider = responseProvider;
            _featureManager = featureManager;

            // The four conditions are resolved once here by their string keys, then queried on
            // every bet evaluation.
            _isSuperFreeSpinsRecovery = conditionProvider.GetCondition<ICondition>("IsSuperFreeSpinsRecovery");
            _isSuperWheelRecovery = conditionProvider.GetCondition<ICondition>("IsSuperWheelRecovery");
            _isFreeSpinStart = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
            _isSuperWheelTrigger = conditionProvider.GetCondition<ICondition>("IsSuperWheelTrigger");
        }

        public void UpdateBetIfNeeded()
        {
            // A zero bet goes through InitializeBet; both paths choose the bet by the same rules
            // and end in SetCurrentBet.
            if (_currentBet == 0)
            {
                InitializeBet();
                return;
            }
            
            UpdateBet();
        }

        public long GetBetValue()
        {
            return _currentBet;
        }

        public void Handle(BetChanged message)
        {
            // Bet changes are ignored while a free-spins start or super wheel trigger is
            // satisfied, leaving the bet as it was.
            if (_isFreeSpinStart.IsSatisfied() || _isSuperWheelTrigger.IsSatisfied())
            {
                return;
            }
            
            UpdateBet();
        }

        private void InitializeBet()
        {
            long newBet;

            // In super free-spins recovery, super wheel recovery or a super wheel trigger, the bet
            // follows the average bet; an average of 0 falls back to the start-game bet value.
            if (_isSuperFreeSpinsRecovery.IsSatisfied() ||
                _isSuperWheelRecovery.IsSatisfied() || 
                _isSuperWheelTrigger.IsSatisfied())
            {
                long averageBet = GetAverageBet();
                newBet = averageBet != 0 ? averageBet : _startGameResponseProvider.Current.BetModel.Value;
            }
            else
            {
                // Outside those states the feature manager's value is used, and a value of 0 is
                // replaced with the start-game bet.
                newBet = _featureManager.FeatureValue;
                if (newBet == 0)
                {
                    newBet = _startGameResponseProvider.Current.BetModel.Value;
                }
            }
            
            SetCurrentBet(newBet);
        }
        
        private void SetCurrentBet(long newBet)
        {
            // Equal values return early, so OnBetChanged fires only on a real change:
            // re-evaluating 500 while the bet is already 500 raises nothing.
            if (_currentBet == newBet)
            {
                return;
            }
            
            _currentBet = newBet;
            OnBetChanged?.Invoke(_currentBet);
        }

        private void UpdateBet()
        {
            long newBet;

            if (_isSuperFreeSpinsRecovery.IsSatisfied() ||
                _isSuperWheelRecovery.IsSatisfied() || 
                _isSuperWheelTrigger.IsSatisfied())
            {
                long averageBet = GetAverageBet();
                newBet = averageBet != 0 ? averageBet : _startGameResponseProvider.Current.BetModel.Value;
            }
            else
            {
                newBet = _featureManager.FeatureValue;
                if (newBet == 0)
                {
                    newBet = _startGameResponseProvider.Current.BetModel.Value;
                }
            }
            
            SetCurrentBet(newBet);
        }

        /// <summary>
        /// Uses the latest spin response's AverageBet and falls back to the start-game response
        /// only when no spin response exists; a spin response whose AverageBet is 0 still yields 0,
        /// which the callers then replace with the start-game bet.
        /// </summary>
        private long GetAverageBet() => _responseProvider.Current?.AverageBet ?? _startGameResponseProvider.Current.AverageBet;
    }
}
