/*
 * Declares a per-frame event source with a time scale, plus a variant that is pulsed by hand.
 */
namespace Evtero
{
	public interface IFramePulse
	{
		event System.Action<float> FramePulsate;

		float TimeScale { get; set; }
	}

	public interface IManualFramePulse : IFramePulse
	{
		void Pulsate(uint frameUid, float frameTime);
    }
}
