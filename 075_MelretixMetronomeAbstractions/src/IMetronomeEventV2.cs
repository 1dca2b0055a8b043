/*
 * Extends the event contract with event type and snake_case SDK fields.
 */
namespace Melretix.Metronome.Abstractions
{
	public interface IMetronomeEventV2 : IMetronomeEvent
	{
		string event_type { get; }
		string sdk_name { get; }
		string sdk_version { get; }
	}
}
