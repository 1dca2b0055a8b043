using System;

namespace MinigameEngine.Infrastructure.Executor
{
    /// <summary>
    /// The older engine's steps that go on from one round into the next (MiniGame25's rounds: a round that
    /// loads stops those of other rounds, the game's end stops all). The executor's steps all end with their
    /// round (none names a shared area, IOnceExecute.SharedArea), so there is none to stop.
    /// </summary>
    public class SharedExecutes : IDisposable
    {
        public static SharedExecutes Instance { get; } = new SharedExecutes();

        public void ClearUnused(string roundName)
        {
        }

        public void Dispose()
        {
        }
    }
}
