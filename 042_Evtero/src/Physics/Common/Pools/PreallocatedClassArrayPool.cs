using System.Collections.Generic;

namespace Evtero.Physics.Common.Pools
{
	/// <summary>
	/// Pools arrays of class instances whose every slot is filled with an object, so callers can
	/// reuse the elements in place (the dynamic tree's nodes). A released array goes back with its objects.
	/// </summary>
	internal class PreallocatedClassArrayPool<T> where T : class, new()
	{
		public readonly List<T[]> Arrays = new List<T[]>();

		/// <summary>
		/// Gives a pooled array at least size long, or a new one, with every slot holding an object.
		/// </summary>
		public T[] GetArray(int size)
		{
			for (int i = 0; i < Arrays.Count; ++i)
			{
				if (Arrays[i].Length >= size)
				{
					T[] found = Arrays[i];
					Arrays.RemoveAt(i);
					return found;
				}
			}
			return Fill(new T[size], 0);
		}

		public void ReleaseArray(T[] array)
		{
			if (array != null)
			{
				Arrays.Add(array);
			}
		}

		private static T[] Fill(T[] array, int from)
		{
			for (int i = from; i < array.Length; ++i)
			{
				array[i] = new T();
			}
			return array;
		}

		public override string ToString()
		{
			long allocated = 0;
			foreach (T[] array in Arrays)
			{
				allocated += array.Length;
			}
			return "{ " + Arrays.Count + " arrays, " + allocated + " elements }";
		}
	}
}
