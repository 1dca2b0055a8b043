using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	/// <summary>
	/// Defines a transition from a state called 'FreeSpin' to a state called 'MakeRequest'.
	/// This transition is activated when a spin event occurs.
	/// </summary>
	public class FreeSpinToMakeRequest : AbstractTransition
	{
		public FreeSpinToMakeRequest(AbstractState targetState)
			: base(targetState, null)
		{
		}

		public override bool EventTest(Event e)
		{
			bool result = default(bool);
			if(e is SpinEvent)
			{
				result = true;
			}

			return result;
		}
	}
}
