/*
 * Contract for any sink that receives published metronome events.
 */
namespace Melretix.Metronome.Abstractions
{
	public interface IMetronome
	{
		void Publish(IMetronomeEvent e);
	}
}
