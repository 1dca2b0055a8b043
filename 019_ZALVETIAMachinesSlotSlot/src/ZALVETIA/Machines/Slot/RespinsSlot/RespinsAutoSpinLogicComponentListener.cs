using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>
    /// The auto spins' listener of a respins slot: respins that end back in idle play the same return to idle as a
    /// regular spin (the auto spins' or the regular one, whichever runs).
    /// </summary>
    public class RespinsAutoSpinLogicComponentListener : AutoSpinGameLogicComponentListener
    {
        private RespinsStateMachine<SpinResponse> _stateMachine;

        public RespinsAutoSpinLogicComponentListener(FooterComponent footerComponent) : base(footerComponent)
        {
        }

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            return _stateMachine = MachineEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
        }

        protected override void CreateAutoSpinAnimation()
        {
            base.CreateAutoSpinAnimation();
            _stateMachine.EndRespinsToIdle.Action = _gameStateMachine.RegularSpinToIdle.Action;
        }

        protected override void CreateRegularSpinAnimation()
        {
            base.CreateRegularSpinAnimation();
            _stateMachine.EndRespinsToIdle.Action = _gameStateMachine.RegularSpinToIdle.Action;
        }
    }
}
