namespace Evtero.Physics.Common.Pools
{
	/// <summary>
	/// Counts what a pool hands out and takes back, so a pool's balance can be logged.
	/// </summary>
	internal class PoolTracker<T> where T : class
	{
		public long Taken;
		public long Returned;

		public void OnTake(T item) { ++Taken; }

		public void OnReturn(T item) { ++Returned; }

		public override string ToString()
		{
			return "{ taken " + Taken + ", returned " + Returned + " }";
		}
	}
}
