using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Components;

namespace Slots.Common.Utils
{
    /// <summary>
    /// A screenshot in text, for the logs: the game's components as they stand, one a line, each
    /// with its type and id.
    /// </summary>
    public class ScreenshotBuilder
    {
        private readonly Game _game;

        public ScreenshotBuilder(Game game)
        {
            _game = game;
        }

        public Task<string> Build(CancellationToken token)
        {
            return Task.Run(() =>
            {
                var text = new StringBuilder();
                foreach (GameComponent component in new List<GameComponent>(_game.Children))
                {
                    token.ThrowIfCancellationRequested();
                    text.AppendLine($"{component.GetType().Name} {component.Id}");
                }
                return text.ToString();
            }, token);
        }
    }
}
