namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Marks a struct as a particle layout: a record the layer stores back to back in its byte
	/// buffer and its updater and renderer read through pointers.
	/// </summary>
	public interface IParticle
	{
	}
}
