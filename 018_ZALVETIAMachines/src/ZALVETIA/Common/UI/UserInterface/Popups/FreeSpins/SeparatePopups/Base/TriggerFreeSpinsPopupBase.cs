using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Popups.FreeSpins.SeparatePopups.Base
{
    /// <summary>A separate free spins popup that tells free spins were triggered (or re-triggered): its scene.</summary>
    public class TriggerFreeSpinsPopupBase : UiControl
    {
        public TriggerFreeSpinsPopupBase(ContainerNode node) : base(node)
        {
        }
    }
}
