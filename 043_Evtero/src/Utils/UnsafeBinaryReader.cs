namespace Evtero.Utils
{
	/// <summary>
	/// Reads little-endian values straight from unmanaged memory, moving forward as it reads. It
	/// does no bounds checks: the caller knows the block's size.
	/// </summary>
	public unsafe class UnsafeBinaryReader
	{
		public enum SeekOrigin
		{
			Begin,
			Current
		}

		private readonly byte* _start;
		private byte* _current;

		public UnsafeBinaryReader(byte* buffer)
		{
			_start = buffer;
			_current = buffer;
		}

		/// <summary>
		/// Offset of the next read from the start of the block.
		/// </summary>
		public long Position => _current - _start;

		public byte* CurrentPointer => _current;

		public void SetPosition(long offset, SeekOrigin origin)
		{
			_current = (origin == SeekOrigin.Begin ? _start : _current) + offset;
		}

		public int ReadInt32()
		{
			var value = *(int*)_current;
			_current += sizeof(int);
			return value;
		}

		public uint ReadUInt32()
		{
			var value = *(uint*)_current;
			_current += sizeof(uint);
			return value;
		}
	}
}
