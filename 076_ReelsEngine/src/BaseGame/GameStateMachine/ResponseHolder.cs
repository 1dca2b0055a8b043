/*
 * Holds the current and previous spin responses shared by states and transitions.
 */
namespace ReelsEngine.BaseGame.GameStateMachine
{
	public class ResponseHolder<TResponse> where TResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
	{
		public TResponse CurrentResponse;
		public TResponse PreviousResponse;
	}
}
