namespace Evtero.Utils
{
	/// <summary>
	/// Whether a buffer holds data.
	/// </summary>
	public enum BufferState
	{
		Empty,
		Full
	}
}
