using System;
using System.Threading;
using System.Threading.Tasks;

namespace Slots.Common.Helpers
{
    /// <summary>
    /// Tasks made of events.
    /// </summary>
    public static class TaskHelpers
    {
        /// <summary>The task's failure logged once it ends (the extension's form, as 343's hive popup calls it).</summary>
        public static void TrackError(Task task) => task.TrackError();

        /// <summary>
        /// A task that ends with the event's first value (the handler is then taken off again),
        /// or is cancelled with the token.
        /// </summary>
        public static Task<T> FromEvent<T>(Action<Action<T>> subscribe, Action<Action<T>> unsubscribe, CancellationToken token = default)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<T> handler = null;
            CancellationTokenRegistration registration = default;
            handler = value =>
            {
                if (completion.TrySetResult(value))
                {
                    unsubscribe(handler);
                    registration.Dispose();
                }
            };
            subscribe(handler);
            if (token.CanBeCanceled)
            {
                registration = token.Register(() =>
                {
                    if (completion.TrySetCanceled(token))
                    {
                        unsubscribe(handler);
                    }
                });
            }
            return completion.Task;
        }

        /// <summary>The same for an event without a value (an action's Done).</summary>
        public static Task FromEvent(Action<Action> subscribe, Action<Action> unsubscribe, CancellationToken token = default)
        {
            Action plain = null;
            return FromEvent<bool>(handler => subscribe(plain = () => handler(true)), handler => unsubscribe(plain), token);
        }
    }
}
