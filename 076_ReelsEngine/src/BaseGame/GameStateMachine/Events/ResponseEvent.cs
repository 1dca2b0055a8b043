/*
 * An event that carries one spin response of type TResponse, so that transitions can choose the
 * next state from the response's flags.
 */
using Evtero.Events;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Events
{
	public class ResponseEvent<TResponse> : Event where TResponse : SpinResponse
	{
		private readonly TResponse _response;

		public ResponseEvent(TResponse response)
		{
			_response = response;
		}

		public TResponse Response => _response;
	}
}
