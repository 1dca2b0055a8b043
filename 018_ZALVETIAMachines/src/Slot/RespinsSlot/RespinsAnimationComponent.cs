using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>
    /// Puts a respin round's animations (SetAnimation) on the respins state machine's transitions: the round's
    /// recovery, each respin's start, the stops and wins of the spin that begins it, of the respins and of the last.
    /// </summary>
    abstract class RespinsAnimationComponent : SlotComponent
    {
        protected RespinsStateMachine<SpinResponse> _stateMachine;

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            return _stateMachine = MachineEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
        }

        protected void SetAnimation(IRespinsAnimationBuilder builder)
        {
            _stateMachine.InitToRespinsRecovery.SetLazyAnimation(r => builder.RespinsRecoveryAnimation(r));
            // (the round's begin, end and recovery play nothing themselves: each goes on once entered, as the multi-engine respins' do)
            _stateMachine.BeginRespins.EnterAction = new Evtero.Actions.FuncIntervalAction(_stateMachine.Resume, true);
            _stateMachine.EndOfRespins.EnterAction = new Evtero.Actions.FuncIntervalAction(_stateMachine.Resume, true);
            _stateMachine.RespinsRecovery.EnterAction = new Evtero.Actions.FuncIntervalAction(_stateMachine.Resume, true);
            _stateMachine.RespinsToMakeRequest.SetLazyAnimation(() =>
                builder.RespinsToMakeRequestAnimation(_stateMachine.MakeRequest.CurrentResponse));
            _stateMachine.MakeRequestToStopBeginRespins.SetLazyAnimation(r => builder.MakeRequestToStopBeginRespinsAnimation(r));
            _stateMachine.StopToBeginRespins.SetLazyAnimation(r => builder.StopToBeginRespinsAnimation(r));
            _stateMachine.MakeRequestToStopRespins.SetLazyAnimation(r => builder.MakeRequestToStopRespinsAnimation(r));
            _stateMachine.MakeRequestToEndRespins.SetLazyAnimation(r => builder.MakeRequestToStopRespinsAnimation(r));
            _stateMachine.StopToRespins.SetLazyAnimation(r => builder.StopToRespinsAnimation(r));
            _stateMachine.StopToEndRespins.SetLazyAnimation(r => builder.StopToEndRespinsAnimation(r));
        }
    }
}
