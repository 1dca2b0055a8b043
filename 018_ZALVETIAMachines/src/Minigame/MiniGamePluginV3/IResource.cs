using Evtero;
using Evtero.Components;

namespace ZALVETIA.Machines.Minigame.MiniGamePluginV3
{
    /// <summary>A scene resource of a mini game that builds scenes by key and tells whether any of them is still shown.</summary>
    public interface IResource
    {
        bool IsUsed { get; }

        GameComponent Build(Game game, string key);

        bool Remove(GameComponent sceneObject);
    }
}
