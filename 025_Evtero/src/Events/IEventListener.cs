/*
 * Declares a receiver that is sent events and can be set to block them.
 */
namespace Evtero.Events
{
	public interface IEventListener
	{
		bool BlockEvents { get; set; }

		void SendEvent(Event e);
	}
}
