using System;
using System.Threading;
using System.Threading.Tasks;

namespace Slots.Common.Machines
{
    /// <summary>Runs the machines' server calls; the host hands in its implementation.</summary>
    public interface IRequestFacade
    {
        /// <summary>Runs the call again after each failure until it answers or the token is cancelled.</summary>
        Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> call, CancellationToken token = default);

        /// <summary>Runs the call once; a failure reaches the caller as its exception.</summary>
        Task<T> SafeCall<T>(Func<Task<T>> call, CancellationToken token = default);
    }
}
