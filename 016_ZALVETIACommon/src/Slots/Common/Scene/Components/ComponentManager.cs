using System.Linq;
using Evtero;
using Evtero.Components;
using XLog;

namespace Slots.Common.Scene.Components
{
    /// <summary>
    /// Puts components on the game over everything it holds (each one added draws above those
    /// before it) and takes them off again; components of a logged mode are logged as they come
    /// and go.
    /// </summary>
    public class ComponentManager : IComponentManager
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(ComponentManager));

        private readonly Game _game;

        public ComponentManager(Game game)
        {
            _game = game;
        }

        public void Add(GameComponent component, ComponentOption option)
        {
            if ((option.Mode & Mode.Log) != 0)
            {
                Log.Info($"Showing {component.GetType().Name} ({option.Mode})");
            }
            component.DrawOrder = _game.Children.Select(c => c.DrawOrder).DefaultIfEmpty(0).Max() + 1;
            _game.AddChild(component);
        }

        public void Remove(GameComponent component)
        {
            Log.Trace($"Removing {component.GetType().Name}");
            _game.RemoveChild(component);
        }
    }
}
