using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;

namespace Slots.Common.Screen
{
    /// <summary>
    /// Runs work on the game's thread (its environment's task scheduler).
    /// </summary>
    public class GameThreadDispatcher : IDispatcher
    {
        private readonly Game _game;

        public GameThreadDispatcher(Game game)
        {
            _game = game;
        }

        /// <summary>
        /// At once where it is called on the game thread, as the game thread's environment marshals (a machine's start that
        /// waits there for the work it hands here never waits on itself), else queued to the game thread.
        /// </summary>
        public Task ToGameThreadAsync(Action action)
        {
            if (!_game.CheckAccess())
            {
                return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, _game.Platform.GameThreadEnvironment.TaskScheduler);
            }
            action();
            return Task.CompletedTask;
        }
    }
}
