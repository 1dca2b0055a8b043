/*
 * Shows a shield reward icon on a tile and can fly a shield object from it to a target while the
 * icon plays its anim state. The flying object sits as a child of the holder node, which
 * AnimationFlyingObjHolder exposes so it can be filled from outside. AnimateFlyAsync reads the
 * flight duration from that child and then moves it. InitializeComponents finds the control,
 * sprite and holder nodes first.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.DragonRun;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.DragonRun.Tiles
{
    [DynamicSceneResource("DragonRun/Boards/shields.object", SceneAspect.Portrait)]
    [NotUniquePerMoment(39)]
    public class ShieldRewardIconUiControl : UiControl
    {
        public ContainerNode AnimationFlyingObjHolder => _flyShieldHolder;

        protected ControlNode _shieldControl;

        protected SpriteNode _shield;

        protected ContainerNode _flyShieldHolder;

        public ShieldRewardIconUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        public Task AnimateFlyAsync(ContainerNode flyAnimationTarget)
        {
            // GetFirstChild must find a DragonRunWheelShieldItemUiControl under the holder, so the
            // item has to be placed there before this call. Its default animation duration sets
            // how long the flight lasts.
            int duration = AnimationFlyingObjHolder.GetFirstChild<DragonRunWheelShieldItemUiControl>().GetDefaultAnimationDuration();
            DragonRunObjectFlyAnimator flyAnimator = new DragonRunObjectFlyAnimator(Game.FramePulse, duration);

            // The node that flies is the holder's first ControlNode child, which is looked up
            // separately from the item control used for the duration.
            var animateFly = flyAnimator.Animate(AnimationFlyingObjHolder.GetFirstChild<ControlNode>(), flyAnimationTarget);

            // The returned task finishes only once both the anim state task and the flight task
            // have completed.
            return Task.WhenAll(RewardStateAsync(), animateFly);
        }

        public static class States
        {
            public const string Init = "init";

            public const string Anim = "anim";
        }

        private Task RewardStateAsync()
        {
            return _shieldControl.PostStateMachineEventAsync(States.Anim);
        }

        public void ShieldControl_Init()
        {
            _shieldControl.StateMachine.SendEvent(States.Init);
        }

        public void ShieldControl_Anim()
        {
            _shieldControl.StateMachine.SendEvent(States.Anim);
        }

        protected override void InitializeComponents()
        {
            _shieldControl = _sceneObject.FindById<ControlNode>("shieldControl");
            _shield = _shieldControl.FindById<SpriteNode>("shield");
            _flyShieldHolder = _shieldControl.FindById<ContainerNode>("flyShieldHolder");

            base.InitializeComponents();
        }
    }
}
