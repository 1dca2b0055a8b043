using System.Collections.Generic;
using Evtero.Utils;

namespace Evtero.Physics.Common.Pools
{
	/// <summary>
	/// Pools arrays of structs in 16 buckets, as ClassArrayPool does: bucket i holds arrays of
	/// length 4 &lt;&lt; i, so a returned array may be longer than the size asked for.
	/// </summary>
	internal class StructArrayPool<T> where T : struct
	{
		private long _total;

		public readonly Stack<T[]>[] Buckets = new Stack<T[]>[16];

		public StructArrayPool()
		{
			for (int i = 0; i < Buckets.Length; ++i)
			{
				Buckets[i] = new Stack<T[]>();
			}
		}

		private static void GetBucketInfo(int size, out int bucketIndex, out int bucketSize)
		{
			int pos = MathHelper.BitPos((uint)size);
			bucketIndex = MathHelper.IsPowerOfTwo((uint)size) ? pos - 2 : pos - 1;
			if (bucketIndex < 0)
			{
				bucketIndex = 0;
			}
			bucketSize = 1 << (bucketIndex + 2);
		}

		/// <summary>
		/// A reused array still holds its old elements; callers keep their own count.
		/// </summary>
		public T[] GetArray(int size)
		{
			_total += size;
			GetBucketInfo(size, out int bucketIndex, out int bucketSize);
			Stack<T[]> bucket = Buckets[bucketIndex];
			return bucket.Count > 0 ? bucket.Pop() : new T[bucketSize];
		}

		public void ReleaseArray(ref T[] array)
		{
			ReleaseArray(array);
			array = null;
		}

		public void ReleaseArray(T[] array)
		{
			if (array == null)
			{
				return;
			}
			GetBucketInfo(array.Length, out int bucketIndex, out _);
			Buckets[bucketIndex].Push(array);
		}

		public override string ToString()
		{
			long allocated = 0;
			foreach (Stack<T[]> bucket in Buckets)
			{
				foreach (T[] array in bucket)
				{
					allocated += array.Length;
				}
			}
			return "{ " + allocated + " / " + _total + " (" + (_total == 0 ? 0.0 : 100.0 * allocated / _total).ToString("0.0") + "%) }";
		}
	}
}
