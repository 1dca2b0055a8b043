/*
 * Counts outstanding references and completes a shared Task once the count returns to zero: call
 * AddRef before each pending piece of work and Release after it. The generic variant adds only a
 * settable Result, seeded by its constructor.
 */
using System;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Core
{
	[Obsolete("Don't use this class, its hard to test, it can cause soft lock")]
	public class Awaiter
	{
		private readonly TaskCompletionSource<bool> _tcs;
		private int _counter;

		public Task Task => _tcs.Task;

        public Awaiter()
		{
			this._tcs = new TaskCompletionSource<bool>();
		}

		public void AddRef()
		{
			++_counter;
		}

		public void Release()
		{
			--_counter;
			if (_counter == 0)
			{
				this._tcs.TrySetResult(true);
			}
		}
	}

	[Obsolete("Don't use this class, its hard to test, it can cause soft lock")]
	public class Awaiter<T> : Awaiter
	{
		public T Result { get; set; }

		public Awaiter(T defaultResult = default(T))
		{
			Result = defaultResult;
		}
	}
}
