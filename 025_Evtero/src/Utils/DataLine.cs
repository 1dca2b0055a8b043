/*
 * Describes a slice of a byte array by its offset and length.
 */
namespace Evtero.Utils
{
	public struct DataLine
	{
		public byte[] Data;
		public int Offset;
		public int Length;
	}
}
