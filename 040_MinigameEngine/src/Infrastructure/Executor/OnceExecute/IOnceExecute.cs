/*
 * Declares a disposable task that Start begins and that signals completion through Done.
 */
using System;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
    public interface IOnceExecute : IDisposable
    {
        event EventHandler Done;
        bool IsInitial { get; }

        string SharedArea { get; set; }

        void Start();
    }
}
