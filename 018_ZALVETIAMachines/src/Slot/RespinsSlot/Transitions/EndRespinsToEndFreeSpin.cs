/*
 * Decides whether free spins end after re-spins, using an optional condition from the constructor
 * or, without one, a built-in test of free-spin counts.
 */
namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>Re-spins played in the last free spin: the free spins end (where a machine's condition is given, as it reads that end: 442's).</summary>
public class EndRespinsToEndFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    /// <summary>
    /// Null unless passed; when set, it alone decides, and it receives the current response first
    /// and PreviousResponse second.
    /// </summary>
    private readonly ZALVETIA.Machines.Core.Conditions.ICondition<TResponse, TResponse> _condition;

    public EndRespinsToEndFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder,
        ZALVETIA.Machines.Core.Conditions.ICondition<TResponse, TResponse> condition = null) : base(targetState, responseHolder)
    {
        _condition = condition;
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        if (_condition != null)
            return _condition.IsSatisfied(re.Response, PreviousResponse);
        // Built-in: FreeSpins.Count is 0 now but above 0 in PreviousResponse, with no bonus or
        // scatter; 0 after 1 passes, while 0 after a null PreviousResponse fails.
        return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count == 0 && PreviousResponse != null && PreviousResponse.FreeSpins.Count > 0;
    }
}
