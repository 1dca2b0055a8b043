using Evtero;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.StateMachine
{
    /// <summary>
    /// Machine 214's game state machine, as 231's component makes it: the re-spins' state machine (no file shows a state or
    /// transition of its own).
    /// </summary>
    internal class Slot214GameStateMachine<TResponse> : RespinsStateMachine<TResponse> where TResponse : SpinResponse
    {
        public Slot214GameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor)
        {
        }
    }
}
