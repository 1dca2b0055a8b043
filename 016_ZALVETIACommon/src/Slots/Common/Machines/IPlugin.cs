using Evtero.Components;
using Slots.Common.Navigation;

namespace Slots.Common.Machines
{
    /// <summary>
    /// A game that plugs into the lobby (a machine, a mini game): its scene, pausing while
    /// something covers it, and the back button.
    /// </summary>
    public interface IPlugin : INavigationBackSupport
    {
        int SubGameId { get; }

        GameComponent Scene { get; }

        void Pause(bool pause);
    }

    /// <summary>
    /// Loads the resources (scenes, objects) of a machine's package by name; the owner is the
    /// object the loaded resource lives with.
    /// </summary>
    public interface IResourceFactory
    {
        T Load<T>(string name, object owner = null) where T : class;
    }
}
