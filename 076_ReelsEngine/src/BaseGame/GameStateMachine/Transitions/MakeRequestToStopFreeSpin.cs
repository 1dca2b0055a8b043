using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	/// <summary>
	/// Also matches the spin that ends a series, where the new count is 0 but the previous response
	/// still had free spins. Bonus and scatter have priority over free spin.
	/// </summary>
	public class MakeRequestToStopFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public MakeRequestToStopFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// The null-conditional yields null when there is no previous response, and null > 0 is
			// false.
			return	!re.Response.IsBonus 		&&
					!re.Response.IsScatter 		&&
					!re.Response.FreeSpins.IsBegin		&&
					(re.Response.FreeSpins.Count > 0 ||
					PreviousResponse?.FreeSpins.Count > 0);
		}
	}
}
