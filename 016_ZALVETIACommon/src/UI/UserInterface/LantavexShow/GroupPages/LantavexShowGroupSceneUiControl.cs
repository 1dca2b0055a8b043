/*
 * Drives the page scene that shows one group of collectibles at a time, with left and right
 * buttons, a swipe area and a transition sound. InitializeComponents finds the nodes, and
 * OnInitialize routes the two button clicks to the PrevGroupClicked and NextGroupClicked
 * callbacks. Callers receive the content holder and the swipe area through the two read-only
 * properties and fill them themselves.
 */
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.GroupPages;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.V3.Layout;
using System.Collections.Generic;
using System;

namespace ZALVETIA.Common.UI.UserInterface.LantavexShow.GroupPages
{
    [SceneResource("LantavexShow/GroupPages/groupScene.object")]
    public class LantavexShowGroupSceneUiControl : LayoutUiControl, IAlbumGroupSceneUiControl
    {
        public static class States
        {
            public const System.String Up = @"up";
            public const System.String SoundStop = @"sound_stop";
            public const System.String SoundPlay = @"sound_play";
        }

        // Nodes.

        protected BoundsLayoutElementNode _groupContentHolder;
        protected WidgetNode _swipeArea;
        protected ButtonNode _rightBtn;
        protected ButtonNode _leftBtn;
        protected ControlNode _transitionSound;

        // Outputs.

        public event Action<System.Int32> KingdomSetClicked;

        /// <summary>
        /// These are settable delegate properties, not events, so assigning one replaces any
        /// earlier handler rather than adding to it.
        /// </summary>
        public Action NextGroupClicked { get; set; }
        public Action PrevGroupClicked { get; set; }

        // Inputs.

        public BoundsLayoutElementNode ContentHolder => _groupContentHolder;
        public WidgetNode SwipeArea => _swipeArea;
        /// <summary>
        /// Both members have empty bodies here, so calling them changes nothing in this scene.
        /// </summary>
        public void UpdateIndicators(List<System.Int32> groupIds) { }
        public void CheckForCurrentGroupSets(System.Int32 groupId) { }

        public LantavexShowGroupSceneUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // The left button maps to the previous group and the right button to the next. Each
            // lambda reads its property at click time, so a callback assigned after initialization
            // is still used.
            _leftBtn.Clicked += () => PrevGroupClicked?.Invoke();
            _rightBtn.Clicked += () => NextGroupClicked?.Invoke();
        }

        public void RightBtn_Up()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_rightBtn.StateMachine, States.Up);
        }

        public void LeftBtn_Up()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_leftBtn.StateMachine, States.Up);
        }

        public void TransitionSound_SoundStop()
        {
            // The stop and play methods both target the transitionSound state machine, so the last
            // event sent decides whether the sound plays.
            Evtero.Fsm.BaseStateExtension.SendEvent(_transitionSound.StateMachine, States.SoundStop);
        }

        public void TransitionSound_SoundPlay()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_transitionSound.StateMachine, States.SoundPlay);
        }

        protected override void InitializeComponents()
        {
            // All five nodes are looked up from the scene root, so each id must be unique within
            // the scene object.
            _groupContentHolder = _sceneObject.FindById<BoundsLayoutElementNode>("groupContentHolder");
            _swipeArea = _sceneObject.FindById<WidgetNode>("swipeArea");
            _rightBtn = _sceneObject.FindById<ButtonNode>("rightBtn");
            _leftBtn = _sceneObject.FindById<ButtonNode>("leftBtn");
            _transitionSound = _sceneObject.FindById<ControlNode>("transitionSound");
            base.InitializeComponents();
        }
    }
}
