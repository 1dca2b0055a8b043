/*
 * Drives the silver chest shown by the star converter through one state machine with a default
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
    [SceneResource("LantavexShow/StarConverter/silverChest.object")]
    public class StarConverterSilverChest : UiControl, IStarConverterAnimateChest
    {
        public static class States
        {
            public const System.String Default = @"default";
            public const System.String Anim = @"anim";
        }

        // Nodes.

        protected ControlNode _silverAnim;

        public StarConverterSilverChest(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        /// <summary>
        /// Starts the chest animation by sending the anim event.
        /// </summary>
        public void AnimateChest()
        {
            SilverAnim_Anim();
        }

        // States.

        public void SilverAnim_Default()
        {
            // AnimateChest never calls this, so returning the chest to its default state is left
            // to the caller.
            Evtero.Fsm.BaseStateExtension.SendEvent(_silverAnim.StateMachine, States.Default);
        }

        public void SilverAnim_Anim()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_silverAnim.StateMachine, States.Anim);
        }

        protected override void InitializeComponents()
        {
            // This lookup must run before AnimateChest or either state method, because they all
            // use this node.
            _silverAnim = _sceneObject.FindById<ControlNode>("silverAnim");
            base.InitializeComponents();
        }
    }
}
