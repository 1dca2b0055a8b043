/*
 * Builds a container for a source under its parent, which is null at the root.
 */
namespace AutomationApi.Navigator.Container
{
    public interface IContainerFactory
    {
        IGameComponentContainer CreateGameComponentContainer(object source, IGameComponentContainer parent);
    }
}
