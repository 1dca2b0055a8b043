using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>
    /// Free spins that end with respins left go on to them as a slot that opens in respins does: the respins'
    /// recovery animation (the one the machine's respins animation set on the start's way to them) plays on the
    /// way from the free spins' end too, once the slot has started.
    /// </summary>
    public class EndFreeSpinToRespinRecoveryComponent : EnvironmentComponent
    {
        private RespinsStateMachine<SpinResponse> _stateMachine;

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            return _stateMachine = MachineEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
        }

        public override void OnSlotStarted()
        {
            base.OnSlotStarted();
            _stateMachine.EndFreeSpinToRespinRecovery.Action = _stateMachine.InitToRespinsRecovery.Action;
        }
    }
}
