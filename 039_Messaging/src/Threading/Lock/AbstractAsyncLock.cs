/*
 * Base lock in which the synchronous, Task-returning and Action overloads all wrap their delegate
 * and forward it to the abstract Execute<T>(Func<Task<T>>). A subclass therefore only implements
 * that method and Dispose.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Messaging.Threading.Lock
{
	[PublicAPI]
	public abstract class AbstractAsyncLock : IAsyncLock
	{
		public Task<T> Execute<T>(Func<T> func)
			=> Execute(async () => await Task.FromResult(func()));

		public async Task Execute(Func<Task> asyncAction)
			=> await Execute<object>(async () => { await asyncAction(); return null; });

		public async Task Execute(Action action)
			=> await Execute(() => { action(); return Task.CompletedTask; });
		
		public abstract Task<T> Execute<T>(Func<Task<T>> asyncFunc);
	
		public abstract void Dispose();
	}
}
