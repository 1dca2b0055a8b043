using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface
{
    /// <summary>
    /// A marketing area's control: its root node is placed into the screen's holder.
    /// </summary>
    public interface IMcaUiControl
    {
        AbstractNode RootObject { get; }
    }
}
