/*
 * Builds an already-faulted Task<T> carrying the given exception, using TaskCompletionSource.
 */
using System;
using System.Threading.Tasks;

namespace Communicator.Core.Utils
{
	public static class TaskUtils
	{
		public static Task<T> FromException<T>(Exception ex)
		{
			var tcs = new TaskCompletionSource<T>();
			tcs.SetException(ex);
			return tcs.Task;
		}
	}
}
