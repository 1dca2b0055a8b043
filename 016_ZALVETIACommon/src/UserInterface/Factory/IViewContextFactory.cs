using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.Factory
{
    /// <summary>
    /// Gives the view context that a V3 node shows its popups in.
    /// </summary>
    public interface IViewContextFactory
    {
        IViewContext GetViewContextV3(AbstractNode node);
    }
}
