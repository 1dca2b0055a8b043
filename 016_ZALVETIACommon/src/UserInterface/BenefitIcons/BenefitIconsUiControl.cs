using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.BenefitIcons
{
    /// <summary>
    /// A row of benefit icons that a payment page takes in; nothing calls a member of it.
    /// </summary>
    public class BenefitIconsUiControl : UiControl
    {
        public BenefitIconsUiControl(ContainerNode root) : base(root)
        {
        }
    }
}
