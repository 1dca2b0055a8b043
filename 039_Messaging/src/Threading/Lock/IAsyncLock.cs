using System;
using System.Threading.Tasks;

namespace Messaging.Threading.Lock {
    /// <inheritdoc />
    public interface IAsyncLock : IDisposable {
        /// <inheritdoc />
        /// <summary>Executes async function body</summary>
        /// <returns>An asynchronous sequence of lock function</returns>
        Task<T> Execute<T>(Func<Task<T>> asyncFunc);

        /// <inheritdoc />
        /// <summary>Executes sync function body</summary>
        /// <returns>A lock function result</returns>
        Task<T> Execute<T>(Func<T> func);

        /// <inheritdoc />
        /// <summary>Executes async function body</summary>
        /// <returns>An asynchronous sequence of lock function</returns>
        Task Execute(Func<Task> asyncAction);

        /// <inheritdoc />
        /// <summary>Executes sync function body</summary>
        /// <returns>A lock function result</returns>
        Task Execute(Action action);
    }
}
