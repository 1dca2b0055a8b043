using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace Slots.Common.Machines
{
    /// <summary>
    /// The program's request facade, which it hands the machines it opens: a call that must answer is
    /// tried again after each failure, a moment later, until it answers or the token is cancelled.
    /// </summary>
    public class RequestFacade : IRequestFacade
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(RequestFacade));

        /// <summary>How long a failed call waits before it is tried again.</summary>
        public TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(1);

        public async Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> call, CancellationToken token = default)
        {
            while (true)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    return await call();
                }
                catch (HttpRequestException e)
                {
                    Log.Warn("A machine's request failed; trying again.", e);
                }
                await Task.Delay(RetryDelay, token);
            }
        }

        public Task<T> SafeCall<T>(Func<Task<T>> call, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            return call();
        }
    }
}
