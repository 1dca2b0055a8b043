using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.BoostMode.Indicator
{
    /// <summary>
    /// The kinds of boost an indicator shows, by the numbers the server gives them.
    /// </summary>
    public enum BoostType
    {
    }

    /// <summary>
    /// Base of the controls that show a boost on an offer or in the machine.
    /// </summary>
    public abstract class BoostIndicatorBaseUiControl : UiControl
    {
        protected BoostIndicatorBaseUiControl(AbstractNode root)
            : base(root)
        {
        }
    }
}
