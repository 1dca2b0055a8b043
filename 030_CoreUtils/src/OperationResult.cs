namespace Core.Utils {
    /// <summary>
    /// The outcome of an operation without a value: completed or cancelled.
    /// </summary>
    public sealed class OperationResult : IOperationResult {
        public static readonly IOperationResult Completed = new OperationResult(false);
        public static readonly IOperationResult Cancelled = new OperationResult(true);

        private OperationResult(bool isCancelled) {
            IsCancelled = isCancelled;
        }

        public bool IsCancelled { get; }
    }

    /// <summary>
    /// The outcome of an operation with a value. A default-constructed result carries no value and
    /// is cancelled.
    /// </summary>
    public struct OperationResult<T> : IOperationResult {
        private readonly bool _completed;

        public OperationResult(T result) {
            Result = result;
            _completed = true;
        }

        public T Result { get; }

        public bool IsCancelled => !_completed;
    }
}
