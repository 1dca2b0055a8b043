/*
 * Three events with no payload, which transitions tell apart only by their type.
 */
using Evtero.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Events
{
	public class SpinEvent : Event
	{
	}

	public class AutoSpinEvent : Event
	{
	}

	public class StopEvent : Event
	{
	}
}
