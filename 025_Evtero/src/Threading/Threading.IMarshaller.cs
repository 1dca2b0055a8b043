/*
 * Declares running an action, with or without a state argument, in a synchronous or an
 * asynchronous form.
 */
using System;

namespace Evtero.Threading
{
	public interface IMarshaller
	{
		void Marshal(Action action);

		void Marshal<T>(Action<T> action, T state);

		void MarshalAsync(Action action);

		void MarshalAsync<T>(Action<T> action, T state);
	}
}
