using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Components
{
    /// <summary>A fast spin: while fast spins are on, the reels stop at once as the answer is in, as on the player's stop.</summary>
    public class DefaultFastSpinSpinLogicComponent : SlotComponent
    {
        private const string StopState = "Stop";

        private readonly FastSpinDataProvider _fastSpinDataProvider;
        private readonly IGameStateMachine _stateMachine;
        private bool _isStopping;

        public DefaultFastSpinSpinLogicComponent(FastSpinDataProvider fastSpinDataProvider, IGameStateMachine stateMachine)
        {
            _fastSpinDataProvider = fastSpinDataProvider;
            _stateMachine = stateMachine;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            if (_stateMachine.HasState(StopState))
                _stateMachine.GetState<BaseState>(StopState).Entered += OnStopEntered;
        }

        public override void Unsubscribe()
        {
            if (_stateMachine.HasState(StopState))
                _stateMachine.GetState<BaseState>(StopState).Entered -= OnStopEntered;
            base.Unsubscribe();
        }

        private void OnStopEntered()
        {
            // The stop at once comes back to the stop, which is not stopped again.
            if (_fastSpinDataProvider.IsFastSpinFeatureEnabled && !_isStopping)
            {
                _isStopping = true;
                try
                {
                    _stateMachine.DoStop();
                }
                finally
                {
                    _isStopping = false;
                }
            }
        }
    }
}
