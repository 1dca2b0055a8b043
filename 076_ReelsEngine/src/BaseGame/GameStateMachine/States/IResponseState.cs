/*
 * Gives a state the current and previous spin responses; covariance lets it stand in for a
 * base-response state.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.States {
    public interface IResponseState<out TResponse> where TResponse : SpinResponse {
        TResponse CurrentResponse { get; }
        TResponse PreviousResponse { get; }
    }

    /// <summary>
    /// Callback receiving current and previous responses, in that order.
    /// </summary>
    public delegate void StateParamedAction<in T>(T current, T previous) where T : SpinResponse;
}
