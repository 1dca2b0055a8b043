/*
 * Shows an album group walkthrough overlay with a reward text, a got-it button, and a top capsule
 * and content area that animate separately. OnInitialize forwards got-it clicks through
 * GotItClicked and sets the fakeBtn node to accept all touch events. Each public state method
 * sends one event to either the capsule or the content state machine. ContentHolder is exposed so
 * callers can place content inside it. The nodes found in InitializeComponents must be set before
 * the click wiring or any state method runs.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Models;
using Slots.Common.Screen;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Evtero.MVC;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Walkthrough
{
    [DynamicSceneResource("{LantavexShow}/GroupWalkthrough/group{42}Walkthrough.object")]
    public class AlbumGroupWalkthroughScreen : UiControl
    {
        public static class States
        {
            public const string Init = "init";
            public const string Appear = "appear";
            public const string Disappear = "disappear";
            public const string Up = "up";
        }

        protected WidgetNode _fakeBtn;
        protected BoundsLayoutElementNode _topHolder;
        protected BoundsLayoutElementNode _contentHolder;
        protected ProjectionSizeNode _topPanel;
        protected ControlNode _backgroundStates;
        protected ControlNode _contentStates;
        protected ControlNode _statesCapsule;
        protected ButtonNode _gotItBtn;
        protected BitmapTextNode _rewardTxt;

        public AlbumGroupWalkthroughScreen(ContainerNode node)
            : base(node)
        {
        }

        public BoundsLayoutElementNode ContentHolder => _contentHolder;
        public event Action GotItClicked;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The lambda reads GotItClicked at click time, so handlers added after initialization
            // still receive clicks.
            _gotItBtn.Clicked += () =>
            {
                GotItClicked?.Invoke();
            };

            _fakeBtn.AcceptAllTouchEvent();
        }

        public void SetReward(long reward)
        {
            // The reward is formatted by ToCommaSeparatedString and shown as given, with no range
            // check.
            _rewardTxt.TextRenderer.Text = reward.ToCommaSeparatedString();
        }

        public void StatesCapsule_Init()
        {
            _statesCapsule.StateMachine.SendEvent("init");
        }

        public void StatesCapsule_Appear()
        {
            _statesCapsule.StateMachine.SendEvent("appear");
        }

        public void StatesCapsule_Disappear()
        {
            _statesCapsule.StateMachine.SendEvent("disappear");
        }

        public void GotItBtn_Up()
        {
            _gotItBtn.StateMachine.SendEvent("up");
        }

        public void ContentStates_Init()
        {
            _contentStates.StateMachine.SendEvent("init");
        }

        public void ContentStates_Appear()
        {
            _contentStates.StateMachine.SendEvent("appear");
        }

        public void ContentStates_Disappear()
        {
            _contentStates.StateMachine.SendEvent("disappear");
        }

        protected override void InitializeComponents()
        {
            // The lookups follow the scene hierarchy: the top panel is found under topHolder, the
            // capsule under the top panel, and the button and reward text under the capsule.
            _fakeBtn = _sceneObject.FindById<WidgetNode>("fakeBtn");
            _topHolder = _sceneObject.FindById<BoundsLayoutElementNode>("topHolder");
            _contentHolder = _sceneObject.FindById<BoundsLayoutElementNode>("contentHolder");
            _topPanel = _topHolder.FindById<ProjectionSizeNode>("topPanel");
            _backgroundStates = _contentHolder.FindById<ControlNode>("backgroundStates");
            _contentStates = _contentHolder.FindById<ControlNode>("contentStates");
            _statesCapsule = _topPanel.FindById<ControlNode>("statesCapsule");
            _gotItBtn = _statesCapsule.FindById<ButtonNode>("gotItBtn");
            _rewardTxt = _statesCapsule.FindById<BitmapTextNode>("rewardTxt");

            base.InitializeComponents();
        }
    }
    // class AlbumGroupWalkthroughScreen
}
// namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Walkthrough
