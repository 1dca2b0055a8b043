using Evtero.Scene.V2;

namespace Slots.Common.Navigation
{
    /// <summary>
    /// Something shown through its scene object.
    /// </summary>
    public interface ISceneObjectHolder
    {
        SceneObject SceneObject { get; }
    }

    /// <summary>
    /// A view that handles the back button while it is on the navigation stack; true when it did.
    /// </summary>
    public interface INavigationBackSupport
    {
        bool OnNavigateBack();
    }
}
