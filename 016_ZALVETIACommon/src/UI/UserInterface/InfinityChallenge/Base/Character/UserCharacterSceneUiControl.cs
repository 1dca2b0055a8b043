/*
 * Concrete user character built from the sceneAvatar scene. It finds the avatar root and the small
 * avatar holder by id. It gives CharacterBase the jump and slide state ids and that holder as the
 * avatar holder. It also exposes methods that send each state's id as an event to the avatar
 * root's state machine, and it sets draw order 1 after base initialization.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Character
{
    [DynamicSceneResource("{InfinityCommon}/BoardCommon/sceneAvatar.object", SceneAspect.Standard)]
    [NotUniquePerMoment(UiControlHierarchyDepth.ScrollPage)]
    public class UserCharacterSceneUiControl : CharacterBase
    {
        /// <summary>
        /// These ids serve both as the state names handed to CharacterBase and as the event names
        /// sent below. They must match the states defined in the scene.
        /// </summary>
        public static class States
        {
            public const string Default = "default";
            public const string PreJump = "pre_jump";
            public const string Jump = "jump";
            public const string PostJump = "post_jump";
            public const string Slide = "slide";
        }
        
        protected ControlNode _sceneAvatarRoot;
        protected ContainerNode _smallAvatarHolder;
        protected override string PreJumpStateName => States.PreJump;
        protected override string JumpStateName => States.Jump;
        protected override string PostJumpStateName => States.PostJump;
        protected override string SlideStateName => States.Slide;
        protected override ContainerNode AvatarHolder => _smallAvatarHolder;

        /// <summary>
        /// Reads the jump state from the avatar root's state machine. CharacterBase reads its
        /// states from its own scene object instead.
        /// </summary>
        public Evtero.Actions.Interval.AbstractIntervalAction JumpAction =>
            _sceneAvatarRoot.StateMachine.FindStateById(States.Jump).EnterAction;

        public UserCharacterSceneUiControl(AbstractNode node) : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            DrawOrder = 1;
        }

        /// <summary>
        /// Each method only posts the state id as an event, so each state must be reachable by an
        /// event of the same name.
        /// </summary>
        public void SceneAvatarRoot_Default()
        {
            _sceneAvatarRoot.StateMachine.SendEvent(States.Default);
        }

        public void SceneAvatarRoot_PreJump()
        {
            _sceneAvatarRoot.StateMachine.SendEvent(States.PreJump);
        }

        public void SceneAvatarRoot_Jump()
        {
            _sceneAvatarRoot.StateMachine.SendEvent(States.Jump);
        }

        public void SceneAvatarRoot_PostJump()
        {
            _sceneAvatarRoot.StateMachine.SendEvent(States.PostJump);
        }

        public void SceneAvatarRoot_Slide()
        {
            _sceneAvatarRoot.StateMachine.SendEvent(States.Slide);
        }
        
        protected override void InitializeComponents()
        {
            // Both nodes are looked up before base.InitializeComponents runs, so AvatarHolder
            // already returns the holder during that call.
            _sceneAvatarRoot = _sceneObject.FindById<ControlNode>("sceneAvatarRoot");
            _smallAvatarHolder = _sceneAvatarRoot.FindById<ContainerNode>("smallAvatarHolder");
            base.InitializeComponents();
        }
    }
}
