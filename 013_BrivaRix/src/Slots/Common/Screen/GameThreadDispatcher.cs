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

        public Task ToGameThreadAsync(Action action)
        {
            return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, _game.Platform.GameThreadEnvironment.TaskScheduler);
        }
    }
}
