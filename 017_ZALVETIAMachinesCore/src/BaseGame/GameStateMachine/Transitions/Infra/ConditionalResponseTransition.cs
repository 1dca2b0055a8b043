namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;

using Evtero.Fsm;

using Conditions;

using Events;

using ReelNetAPI;

/// <summary>
/// Taken on a response for which the condition holds, given the current and the previous
/// response; the response is posted again once it has finished.
/// </summary>
public class ConditionalResponseTransition<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    private readonly ICondition<TResponse, TResponse> _condition;

    public ConditionalResponseTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder, ICondition<TResponse, TResponse> condition)
        : base(targetState, responseHolder)
    {
        _condition = condition;
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return _condition.IsSatisfied(re.Response, PreviousResponse!);
    }
}
