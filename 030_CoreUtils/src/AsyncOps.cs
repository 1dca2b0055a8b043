using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Utils {
    [StructLayout(LayoutKind.Auto)] public static class AsyncOps {
        public static Task<OperationResult<T>> TryOnBackgroundThread<T>(Func<T> func, CancellationToken cancellation) =>
            Try(() => TaskUtils.Run(func), cancellation);

        public static Task<IOperationResult> TryOnBackgroundThread(Action action, CancellationToken cancellation) =>
            Try(() => TaskUtils.Run(action), cancellation);

        /// <summary>
        /// Runs the given function like Try, but reports the operation as cancelled whenever cancellation was requested by the time it finished.
        /// </summary>
        public static async Task<OperationResult<T>> TryStrict<T>(Func<Task<T>> func, CancellationToken cancellation) {
            // Even a successful result is discarded if cancellation arrived while it ran.
            var result = await Try(func, cancellation);
            return cancellation.IsCancellationRequested
                ? new OperationResult<T>()
                : result;
        }

        /// <summary>
        /// Runs the given function and returns the result. If the operation was cancelled IsCancelled will be true and Result will be default.
        /// </summary>
        public static async Task<OperationResult<T>> Try<T>(Func<Task<T>> func, CancellationToken cancellation) {
            // Already cancelled: func is never called.
            if (cancellation.IsCancellationRequested) {
                return new OperationResult<T>();
            }
            try {
                return new OperationResult<T>(await func());
            } catch {
                // Any exception, not only OperationCanceledException, counts as cancellation once
                // the token is set; otherwise it propagates unchanged.
                if (cancellation.IsCancellationRequested) return new OperationResult<T>();
                throw;
            }
        }

        /// <summary>
        /// Runs the given function like Try, but reports the operation as cancelled whenever cancellation was requested by the time it finished.
        /// </summary>
        public static async Task<IOperationResult> TryStrict(Func<Task> func, CancellationToken cancellation) {
            // A completed run still reports Cancelled if the token was set by the end.
            var result = await Try(func, cancellation);
            return cancellation.IsCancellationRequested
                ? OperationResult.Cancelled
                : result;
        }

        /// <summary>
        /// Runs the given function and returns the result. If the operation was cancelled IsCancelled will be true.
        /// </summary>
        public static async Task<IOperationResult> Try(Func<Task> func, CancellationToken cancellation) {
            // Checked before starting so no work begins on a cancelled token.
            if (cancellation.IsCancellationRequested) {
                return OperationResult.Cancelled;
            }
            try {
                await func();
            } catch {
                // Failures after cancellation become Cancelled; other failures are rethrown as
                // they are.
                if (cancellation.IsCancellationRequested) return OperationResult.Cancelled;
                throw;
            }
            return OperationResult.Completed;
        }
        
        /// <summary>
        /// Synchronous variant: func runs on the caller's thread with the same cancellation rules.
        /// </summary>
        public static OperationResult<T> Try<T>(Func<T> func, CancellationToken cancellation) {
            if (cancellation.IsCancellationRequested) { return new OperationResult<T>(); }
            try { return new OperationResult<T>(func()); }
            catch {
                if (cancellation.IsCancellationRequested) return new OperationResult<T>();
                throw;
            }
        }
    }
}
