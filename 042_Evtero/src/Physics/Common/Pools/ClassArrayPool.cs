/*
 * Reuses arrays of class references, grouping them into 16 stacks by capacity. Bucket i holds
 * arrays of length 1 << (i + 2): 4, 8, 16 and so on. GetArray hands back a pooled array from the
 * matching stack, or allocates a new one at the bucket's full length. ReleaseArray pushes an array
 * onto the stack chosen from its length.
 */
using System.Collections.Generic;
using Evtero.Utils;

namespace Evtero.Physics.Common.Pools
{
	internal class ClassArrayPool<T> where T : class
	{
		/// <summary>
		/// Counts the total number of elements ever requested, not the capacities handed out.
		/// </summary>
		private long _total;

		public readonly Stack<T[]>[] Buckets = new Stack<T[]>[16];

		public readonly PoolTracker<T[]> Tracker = new PoolTracker<T[]>();

		public ClassArrayPool()
		{
			for (int i = 0; i < Buckets.Length; ++i)
			{
				Buckets[i] = new Stack<T[]>();
			}
		}

		private void GetBucketInfo(int size, out int bucketIndex, out int bucketSize)
		{
			int pos = MathHelper.BitPos((uint) size);
			// Any index below 0 is raised to 0, so the smallest arrays ever made have 4 slots.
			bucketIndex = MathHelper.IsPowerOfTwo((uint) size) ? pos - 2 : pos - 1;
			if (bucketIndex < 0)
			{
				bucketIndex = 0;
			}
			bucketSize = 1 << (bucketIndex + 2);
		}

		/// <summary>
		/// The array returned can be longer than size. A reused array still holds whatever
		/// references it had when it was released.
		/// </summary>
		public T[] GetArray(int size)
		{
			_total += size;

			GetBucketInfo(size, out int bucketIndex, out int bucketSize);

			Stack<T[]> bucket = Buckets[bucketIndex];
			if (bucket.Count > 0)
			{
				return bucket.Pop();
			}
			else
			{
				return new T[bucketSize];
			}
		}

		/// <summary>
		/// Sets the caller's variable to null, so that variable can no longer reach the pooled
		/// array.
		/// </summary>
		public void ReleaseArray(ref T[] array)
		{
			ReleaseArray(array);
			array = null;
		}

		public void ReleaseArray(T[] array)
		{
			int length = array.Length;
			GetBucketInfo(length, out int bucketIndex, out _);

			Stack<T[]> bucket = Buckets[bucketIndex];
			bucket.Push(array);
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
			// Compares the elements now sitting idle in the pool with all elements ever requested.
			return "{ " + allocated + " / " + _total + " (" + (100.0 * allocated / _total).ToString("0.0") + "%) }";
		}
	}

}
