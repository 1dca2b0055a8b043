/*
 * Gives a transition the current and previous spin responses, covariant in the response type.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra {
    public interface IResponseTransition<out TResponse> where TResponse : SpinResponse {
        TResponse CurrentResponse { get; }
        TResponse PreviousResponse { get; }
    }
}
