namespace Evtero.Utils
{
	/// <summary>
	/// Scroll-bar output mapped into virtual space. VirtPos is normalized to [0; 1].
	/// </summary>
	public struct BarResult
	{
		/// <summary>
		/// Normalized virtual position [0; 1].
		/// </summary>
		public float VirtPos;

		/// <summary>
		/// Virtual content size as number of rendering elements (virtual range values).
		/// </summary>
		public int VirtPageSize;
	}
}
