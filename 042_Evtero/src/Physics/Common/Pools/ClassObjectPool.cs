using System.Collections.Generic;

namespace Evtero.Physics.Common.Pools
{
	/// <summary>
	/// Pools single reusable instances. GetObject hands out a released instance when there is one
	/// and a new one otherwise; a released object keeps whatever state it had.
	/// </summary>
	internal class ClassObjectPool<T> where T : class, new()
	{
		private long _created;
		private long _requested;

		public readonly Stack<T> Objects = new Stack<T>();

		public T GetObject()
		{
			++_requested;
			if (Objects.Count > 0)
			{
				return Objects.Pop();
			}
			++_created;
			return new T();
		}

		public void ReleaseObject(T obj)
		{
			Objects.Push(obj);
		}

		public void ReleaseObject(ref T obj)
		{
			ReleaseObject(obj);
			obj = null;
		}

		public override string ToString()
		{
			return "{ " + Objects.Count + " pooled, " + _created + " created / " + _requested + " requested }";
		}
	}
}
