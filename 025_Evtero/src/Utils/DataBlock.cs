/*
 * Describes a native two-dimensional block by its pointer, columns, rows, row pitch and element
 * size.
 */
namespace Evtero.Utils
{
	public struct DataBlock
	{
		public System.IntPtr Data;
		public int Columns;
		public int Pitch;
		public int Rows;
		public int ElementSize;
	}
}
