namespace Evtero.Utils
{
	/// <summary>
	/// Input for scroll-bar computation. Position is normalized to [0; 1]. The sizes are counts of
	/// elements, and MinDefaultVirtPageSize is the lower bound for the virtual page.
	/// </summary>
	public struct BarParameters
	{
		/// <summary>
		/// Normalized position [0; 1].
		/// </summary>
		public float Position;

		/// <summary>
		/// Real content size as number of rendering elements (range values).
		/// </summary>
		public int PageSize;

		/// <summary>
		/// Real content size (range max value).
		/// </summary>
		public int ContentSize;

		/// <summary>
		/// Virtual content size (range max value).
		/// </summary>
		public int VirtContentSize;

		/// <summary>
		/// Minimal virtual content size as number of rendering elements (virtual range values).
		/// </summary>
		public int MinDefaultVirtPageSize;
	}
}
