/*
 * Drives the wooden chest shown by the star converter through one state machine with a default
 * state and an animation state. AnimateChest, the member required by the chest animation
 * interface, sends the animation event, and InitializeComponents finds the node it targets.
 */
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.StarConverter.Chest;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.V3.Layout;

namespace ZALVETIA.Common.UI.UserInterface.LantavexShow.StarConverter.Chests
{
    [SceneResource("LantavexShow/StarConverter/woodenChest.object")]
    public class StarConverterWoodenChest : UiControl, IStarConverterAnimateChest
    {
        public static class States
        {
            public const System.String Default = @"default";
            public const System.String Anim = @"anim";
        }

        // Nodes.

        protected ControlNode _woodenAnim;

        public StarConverterWoodenChest(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        /// <summary>
        /// Starts the chest animation by sending the anim event; the factory also returns this
        /// chest for id 21 and for any unknown id.
        /// </summary>
        public void AnimateChest()
        {
            WoodenAnim_Anim();
        }

        // States.

        public void WoodenAnim_Default()
        {
            // AnimateChest never calls this, so returning the chest to its default state is left
            // to the caller.
            Evtero.Fsm.BaseStateExtension.SendEvent(_woodenAnim.StateMachine, States.Default);
        }

        public void WoodenAnim_Anim()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_woodenAnim.StateMachine, States.Anim);
        }

        protected override void InitializeComponents()
        {
            // This lookup must run before AnimateChest or either state method, because they all
            // use this node.
            _woodenAnim = _sceneObject.FindById<ControlNode>("woodenAnim");
            base.InitializeComponents();
        }
    }
}
