/*
 * Holds three-slot fixed arrays. Array3<T> works for any T by switching on the index. Array3OfByte
 * reads its bytes by pointer offset from Item0 and relies on the three fields lying next to each
 * other. Both check the index only in DEBUG builds.
 */
using System.Diagnostics;

namespace Evtero.Physics.Common
{
	struct Array3<T>
	{
		public T Item0;
		public T Item1;
		public T Item2;

		public T this[int index]
		{
			get
			{
				Verify(index);

				switch (index)
				{
					case 0: return Item0;
					case 1: return Item1;
					case 2: return Item2;
					// This branch is reached only when DEBUG is not defined, so Verify has been
					// compiled away.
					default: return default(T);
				}
			}
			set
			{
				Verify(index);

				switch (index)
				{
					case 0: Item0 = value; break;
					case 1: Item1 = value; break;
					case 2: Item2 = value; break;
				}
			}
		}

		[Conditional("DEBUG")]
		private static void Verify(int index)
		{
			if (index < 0 || 3 <= index)
			{
				throw new System.ArgumentOutOfRangeException();
			}
		}
	}

	public unsafe struct Array3OfByte
	{
		public byte Item0;
		public byte Item1;
		public byte Item2;

		public byte this[int index]
		{
			get
			{
				Verify(index);
				// An index outside 0 to 2 in a non-DEBUG build reads memory past the three fields.
				fixed (byte* p = &Item0) { return *(p + index); }
			}
			set
			{
				Verify(index);
				fixed (byte* p = &Item0) { *(p + index) = value; }
			}
		}

		[Conditional("DEBUG")]
		private static void Verify(int index)
		{
			if (index < 0 || 3 <= index)
			{
				throw new System.ArgumentOutOfRangeException();
			}
		}
	}

}
