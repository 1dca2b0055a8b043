using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Core.EventArgs;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;

namespace ZALVETIA.Machines.Slot.Slot.Slot57
{
    /// <summary>
    /// A free-fall game restored in the middle of its falls (the free-fall state machine's respin recovery): the
    /// respins' recovery popup is told (ReSpins.Recovery, with the answer's respins), and the state machine goes on
    /// with the next fall.
    /// </summary>
    class RespinRecoveryPopupComponent : SlotComponent
    {
        private FreeFallGameStateMachine<SpinResponse> _stateMachine;

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            return _stateMachine = MachineEnvironment.GetGameStateMachine<FreeFallGameStateMachine<SpinResponse>>();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            if (_stateMachine != null)
            {
                _stateMachine.RespinRecovery.ParamedEntered += OnRespinRecovery;
            }
        }

        public override void Unsubscribe()
        {
            if (_stateMachine != null)
            {
                _stateMachine.RespinRecovery.ParamedEntered -= OnRespinRecovery;
            }
            base.Unsubscribe();
        }

        private void OnRespinRecovery(SpinResponse current, SpinResponse previous)
        {
            OnRespinRecovery(current);
        }

        protected virtual void OnRespinRecovery(SpinResponse response)
        {
            MachineEnvironment.EventAggregator.SendMessage(new ReSpins.Recovery(response.TotalReSpins, response.ReSpinCount));
            _stateMachine.Resume();
        }
    }
}
