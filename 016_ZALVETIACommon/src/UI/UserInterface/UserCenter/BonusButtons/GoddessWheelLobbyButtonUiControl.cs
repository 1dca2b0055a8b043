using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
    /// <summary>
    /// The goddess wheel's button among the bottom panel's bonus buttons; its priority behaviour
    /// keeps it in front.
    /// </summary>
    public class GoddessWheelLobbyButtonUiControl : UserCenterBonusButtonItem
    {
        public GoddessWheelLobbyButtonUiControl(ContainerNode root)
            : base(root)
        {
        }
    }
}
