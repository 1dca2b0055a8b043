using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot.Events.BetEvents;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.DataProviders
{
    /// <summary>
    /// Keeps a jackpot on the server's progressive state of its id: its prize pool and bet multiplier, the total bet
    /// played. A spin's answer updates it at once where the update condition holds for it and the item's id (else at
    /// the next Update); a state that carries checkpoints (a won jackpot, as the machines read them) and meets the
    /// win condition wins it.
    /// </summary>
    public class ProgressiveStateJackpotDataProvider : IJackpotItemDataProvider, IListener<BetChanged>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly GameStateMachine<SpinResponse> _stateMachine;
        private readonly SpinResponse _startResponse;
        private readonly GameFeatureManager _betManager;
        private readonly ICondition<SpinResponse, int> _updateCondition;
        private readonly ICondition<ProgressiveState> _winCondition;

        public IJackpotItem JackpotItem { get; }

        public ProgressiveStateJackpotDataProvider(IJackpotItem jackpotItem, IEventAggregator eventAggregator,
            GameStateMachine<SpinResponse> stateMachine, SpinResponse startResponse, GameFeatureManager betManager,
            ICondition<SpinResponse, int> updateCondition, ICondition<ProgressiveState> winCondition)
        {
            JackpotItem = jackpotItem;
            _eventAggregator = eventAggregator;
            _stateMachine = stateMachine;
            _startResponse = startResponse;
            _betManager = betManager;
            _updateCondition = updateCondition;
            _winCondition = winCondition;
        }

        public void Initialize()
        {
            _eventAggregator.AddListener(this);
            _stateMachine.MakeRequest.ParamedEntered += OnResponse;
            Apply(_startResponse, false);
        }

        public void Update()
        {
            Apply(_stateMachine.MakeRequest.CurrentResponse ?? _startResponse, true);
        }

        public void Handle(BetChanged message)
        {
            JackpotItem.Recalculate(_betManager.TotalFeatureValue);
        }

        private void OnResponse(SpinResponse current, SpinResponse previous)
        {
            if (_updateCondition.IsSatisfied(current, JackpotItem.Id))
            {
                Apply(current, true);
            }
        }

        private void Apply(SpinResponse response, bool canWin)
        {
            var state = (response?.ProgressiveStates as IEnumerable<ProgressiveState>)?.FirstOrDefault(s => s.id == JackpotItem.Id);
            if (state == null)
            {
                JackpotItem.Recalculate(_betManager.TotalFeatureValue);
                return;
            }
            JackpotItem.Recalculate(state.GetTotalBetMultiplier(), (long)state.coinsPrizePool, _betManager.TotalFeatureValue);
            if (canWin && state.checkpoints != null && _winCondition.IsSatisfied(state))
            {
                JackpotItem.TriggerWin();
            }
        }

        public void Dispose()
        {
            _stateMachine.MakeRequest.ParamedEntered -= OnResponse;
            _eventAggregator.RemoveListener(this);
        }
    }
}
