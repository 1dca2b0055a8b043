using Evtero.Scene.V3;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    /// <summary>
    /// A V3 popup whose scene is a layout (a scale container sized to the screen).
    /// </summary>
    public abstract class PopupV3Layout<T> : PopupV3Base<T>
    {
        protected PopupV3Layout(AbstractNode node)
            : base(node)
        {
        }
    }
}
