/*
 * Contract for running an async operation, with or without a result, under a retry rule, given a
 * cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ClientLibraries.Common.Retriers
{
    public interface IRetrier
    {
        Task ExecuteAsync(Func<Task> action, CancellationToken cancellationToken);
        Task<T> ExecuteAsync<T>(Func<Task<T>> action, CancellationToken cancellationToken);
    }
}
