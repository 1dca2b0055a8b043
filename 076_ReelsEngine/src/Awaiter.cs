using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ReelsEngine
{
	/// <summary>
	/// Lets the listeners of an event hold up the code that raised it: each listener that needs
	/// time calls AddRef and later Release. Awaiting it completes at once while no reference is
	/// held, otherwise when the last reference is released.
	/// </summary>
	public class Awaiter
	{
		private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

		private int _counter;

		/// <summary>
		/// Completed while no reference is held, or once the held references are all released.
		/// </summary>
		public Task Task => _counter == 0 ? Task.CompletedTask : _tcs.Task;

		public void AddRef()
		{
			++_counter;
		}

		public void Release()
		{
			if (_counter == 0)
				return;
			if (--_counter == 0)
				_tcs.TrySetResult(true);
		}

		public TaskAwaiter GetAwaiter()
		{
			return Task.GetAwaiter();
		}
	}

	/// <summary>
	/// An awaiter that also carries a result the listeners may set.
	/// </summary>
	public class Awaiter<T> : Awaiter
	{
		public T Result { get; set; }

		public Awaiter(T defaultResult = default(T))
		{
			Result = defaultResult;
		}
	}
}
