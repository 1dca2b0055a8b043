/*
 * Declares a page controller with a scene node plus shown and closed callbacks.
 */
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.Collectibles
{
    public interface ICollectiblesPageController
    {
        void OnPageShown();
        AbstractNode SceneNode { get; }
        void OnPageClosed();
    }
}
