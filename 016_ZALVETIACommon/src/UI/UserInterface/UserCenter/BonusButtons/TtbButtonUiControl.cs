using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
    /// <summary>
    /// The time travel bonus's button among the bottom panel's bonus buttons; its priority
    /// behaviour keeps it in front.
    /// </summary>
    public class TtbButtonUiControl : UserCenterBonusButtonItem
    {
        public TtbButtonUiControl(ContainerNode root)
            : base(root)
        {
        }
    }
}
