using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

public class MakeRequestToStopFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public MakeRequestToStopFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // Free Spin has a lower priority than the normal spin so we need to make sure it is not the begin and previous spin contains free spins
        // bonus and scatter have priority over free spin
        if (re.Response.IsBonus || re.Response.IsScatter || re.Response.FreeSpins.IsBegin)
        {
            return false;
        }
        else
        {
            // Also matches the spin after the last free spin, when this response has none but the
            // previous one did.
            return re.Response.FreeSpins.Count > 0 || PreviousResponse?.FreeSpins.Count > 0;
        }
    }
}
