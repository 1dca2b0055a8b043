using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.DragonRun
{
    /// <summary>
    /// The shield a wheel's wedge shows and that flies from a reward icon to the shields' balance.
    /// Its scene's root is a control whose "default" state plays the shield's animation.
    /// </summary>
    public class DragonRunWheelShieldItemUiControl : UiControl
    {
        public static class States
        {
            public const string Default = "default";
        }

        public DragonRunWheelShieldItemUiControl(AbstractNode node) : base(node)
        {
        }

        /// <summary>
        /// The length of the default state's animation, in milliseconds.
        /// </summary>
        public int GetDefaultAnimationDuration()
        {
            return (int)((ControlNode)_sceneObject).GetStateActionDuration(States.Default);
        }
    }
}
