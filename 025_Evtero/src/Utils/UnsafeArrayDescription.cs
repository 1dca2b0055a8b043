namespace Evtero.Utils
{
	/// <summary>
	/// Raw array view. Its byte length is ElementsCount * ElementSize.
	/// </summary>
	public struct UnsafeArrayDescription
	{
		public unsafe byte* Pointer;
		public int ElementsCount;
		public int ElementSize;
	}
}
