namespace Evtero.Utils
{
	/// <summary>
	/// Whether a buffer holds data.
	/// </summary>
	public enum BufferState
	{
		Empty,
		Full,
		// Filled again past the level a reader waited for.
		AboveEdge,
		// The names the V3 video node uses.
		Buffering = Empty,
		Buffered = AboveEdge
	}
}
