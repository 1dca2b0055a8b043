/*
 * Runs async actions one after another in the order their callers were numbered. Each holder's
 * task first awaits the previous holder's task and then starts its own action, even if the
 * previous one failed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Messaging.Threading.Synchronization
{
	[PublicAPI]
	public class AsyncActionExecutionQueue
	{
		private long _nextSeqNumber;
		private volatile SaveOrderTaskHolder _tail;

		public Task AddAsyncAction(Func<Task> asyncAction)
		{
			// Each caller gets a unique number; the first call gets 1 and finds the initial tail
			// numbered 0.
			var seqNumber = Interlocked.Increment(ref _nextSeqNumber);

			// The caller spins until the caller numbered one less has published its holder, so
			// holders are linked strictly by number.
			while (seqNumber-1 != _tail.Number)
			{
				/* Make sure that tasks were created in strict sequential order; */
			}
			
			var taskHolder = new SaveOrderTaskHolder(seqNumber, asyncAction, _tail);
			_tail = taskHolder;

			return taskHolder.CurrentTask;
		}

		private class SaveOrderTaskHolder
		{
			public readonly long Number;
			public readonly Task CurrentTask;

			public SaveOrderTaskHolder(long number, Func<Task> action, SaveOrderTaskHolder previous = null)
			{
				Number = number;
				// The returned task completes only after the predecessor finishes and this action
				// ends; its exceptions propagate only to its own awaiters.
				CurrentTask = Task.Run(async () =>
				{
					if (previous != null)
					{
						try
						{
							await previous.CurrentTask;
						}
						catch (Exception)
						{
							// if previous task is failed, then we still must proceed execution of current task
						}
					}

					await action();
				});
			}
		}

		public AsyncActionExecutionQueue()
		{
			long seqNumber = 0;
			_tail = new SaveOrderTaskHolder(seqNumber, () => Task.CompletedTask);
		}
	}
}
