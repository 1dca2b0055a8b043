/*
 * Exposes the current and previous response a transition reads; it is covariant in its response
 * type.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;

using ReelNetAPI;

public interface IResponseTransition<out TResponse> where TResponse : SpinResponse
{
    TResponse? CurrentResponse { get; }
    TResponse? PreviousResponse { get; }
}
