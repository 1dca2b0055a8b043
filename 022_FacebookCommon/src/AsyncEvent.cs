/*
 * Runs Task-returning handlers in sequence, awaiting each before calling the next. The Fired
 * accessors update the shared combined delegate without locks, and Fire works on the handler list
 * as it stood when called.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Facebook.Common
{
    public class AsyncEvent
    {
        public async Task Fire()
        {
            var handlers = _fired.GetInvocationList().Cast<Func<Task>>();

            // We have multiple await statements with event handlers in between, so use an
            // Enumerator to keep track of where we are.
            using (var enumerator = handlers.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    await enumerator.Current();
                }
            }
        }

        /// <summary>
        /// Starts with a no-op handler, so _fired is non-null and Fire can call GetInvocationList
        /// without a null check.
        /// </summary>
        private Func<Task> _fired = () => Task.FromResult(Unit.Nothing);
        public event Func<Task> Fired {
            add
            {
                Func<Task> prev;
                Func<Task> current = _fired;

                do {
                    prev = current;
                    var next = (Func<Task>) Delegate.Combine(prev, value);
                    // CompareExchange stores next only if _fired still equals prev; if another
                    // thread changed it first, the loop retries with the value it returned.
                    current = Interlocked.CompareExchange(ref _fired, next, prev);
                } while (current != prev);
            }

            remove
            {
                Func<Task> prev;
                Func<Task> current = _fired;

                do {
                    prev = current;
                    var next = (Func<Task>) Delegate.Remove(prev, value);
                    current = Interlocked.CompareExchange(ref _fired, next, prev);
                } while (current != prev);
            }
        }
    }
}
