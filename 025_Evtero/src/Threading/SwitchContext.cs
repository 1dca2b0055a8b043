using System;
using System.Runtime.CompilerServices;

namespace Evtero.Threading
{
    /// <summary>
    /// `await SwitchContext.To(environment)` continues the async method on that environment's
    /// thread: at once when already there (unless forceAsync), else through the environment's
    /// queue.
    /// </summary>
    public static class SwitchContext
    {
        public static ThreadEnvironmentAwaitable To(IThreadEnvironment environment, bool forceAsync = false) => new ThreadEnvironmentAwaitable(environment, forceAsync);

        /// <summary>
        /// `await environment.ToAndReturn()`: the same switch written on the environment itself.
        /// </summary>
        public static ThreadEnvironmentAwaitable ToAndReturn(this IThreadEnvironment environment, bool forceAsync = false) => To(environment, forceAsync);
    }

    public readonly struct ThreadEnvironmentAwaitable
    {
        private readonly IThreadEnvironment _environment;
        private readonly bool _forceAsync;

        public ThreadEnvironmentAwaitable(IThreadEnvironment environment, bool forceAsync)
        {
            _environment = environment;
            _forceAsync = forceAsync;
        }

        public ThreadEnvironmentAwaiter GetAwaiter() => new ThreadEnvironmentAwaiter(_environment, _forceAsync);
    }

    public readonly struct ThreadEnvironmentAwaiter : INotifyCompletion
    {
        private readonly IThreadEnvironment _environment;
        private readonly bool _forceAsync;

        public ThreadEnvironmentAwaiter(IThreadEnvironment environment, bool forceAsync)
        {
            _environment = environment;
            _forceAsync = forceAsync;
        }

        public bool IsCompleted => !_forceAsync && _environment.ManagedThreadId == Environment.CurrentManagedThreadId;

        public void OnCompleted(Action continuation) => _environment.MarshalAsync(continuation);

        public void GetResult()
        {
        }
    }
}
