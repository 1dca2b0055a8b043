namespace Core.Utils {
    /// <summary>
    /// The outcome of an operation that may have been cancelled.
    /// </summary>
    public interface IOperationResult {
        bool IsCancelled { get; }
    }
}
