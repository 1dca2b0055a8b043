/*
 * Shows the main album walkthrough overlay with a reward text and got-it, collect and done
 * buttons. OnInitialize turns button clicks into the screen's events and sets the fakeBtn node to
 * accept all touch events. Each state method sends one event to either the capsule or the content
 * state machine. The content events come in appear and disappear pairs, one pair for each part of
 * the walkthrough. The nodes found in InitializeComponents must be set before the click wiring or
 * any state method runs.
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
    [DynamicSceneResource("{LantavexShow}/Walkthrough/walkthrough.object")]
    public class AlbumWalkthroughScreen : LayoutUiControl, IAlbumWalkthroughScreen
    {
        public static class States
        {
            public const string Init = "init";
            public const string Appear = "appear";
            public const string Disappear = "disappear";
            public const string Up = "up";
            public const string FortunaAppear = "fortunaAppear";
            public const string FortunaDisappear = "fortunaDisappear";
            public const string GodAppear = "godAppear";
            public const string GodDisappear = "godDisappear";
            public const string PotAppear = "potAppear";
            public const string PotDisappear = "potDisappear";
        }

        protected WidgetNode _fakeBtn;
        protected BoundsLayoutElementNode _topHolder;
        protected BoundsLayoutElementNode _contentHolder;
        protected ProjectionSizeNode _topPanel;
        protected ControlNode _contentStates;
        protected ControlNode _statesCapsule;
        protected ButtonNode _doneBtn;
        protected ButtonNode _collectBtn;
        protected ButtonNode _gotItBtn;
        protected BitmapTextNode _rewardTxt;

        public event Action GotItClicked;
        public event Action CollectClicked;
        public event Action NextClicked;
        public event Action DoneClicked;

        public AlbumWalkthroughScreen(ContainerNode node)
            : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Each lambda reads its event at click time, so subscribers added after initialization
            // are still called.
            _gotItBtn.Clicked += () =>
            {
                GotItClicked?.Invoke();
            };

            _collectBtn.Clicked += () =>
            {
                CollectClicked?.Invoke();
            };

            // Two handlers are attached to the done button, so one press raises both NextClicked
            // and DoneClicked, and no button raises either event on its own.
            _doneBtn.Clicked += () =>
            {
                NextClicked?.Invoke();
            };

            _doneBtn.Clicked += () =>
            {
                DoneClicked?.Invoke();
            };

            _fakeBtn.AcceptAllTouchEvent();
        }

        public void SetReward(long reward)
        {
            // The reward is formatted by ToCommaSeparatedString and shown as given, with no range
            // check.
            _rewardTxt.TextRenderer.Text = reward.ToCommaSeparatedString();
        }

        public void UpdateItemsAmount(string itemsAmount, int newItemsAmount)
        {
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

        public void ContentStates_FortunaAppear()
        {
            _contentStates.StateMachine.SendEvent("fortunaAppear");
        }

        public void ContentStates_FortunaDisappear()
        {
            _contentStates.StateMachine.SendEvent("fortunaDisappear");
        }

        public void ContentStates_GodAppear()
        {
            _contentStates.StateMachine.SendEvent("godAppear");
        }

        public void ContentStates_GodDisappear()
        {
            _contentStates.StateMachine.SendEvent("godDisappear");
        }

        public void ContentStates_PotAppear()
        {
            _contentStates.StateMachine.SendEvent("potAppear");
        }

        public void ContentStates_PotDisappear()
        {
            _contentStates.StateMachine.SendEvent("potDisappear");
        }

        public void DoneBtn_Up()
        {
            _doneBtn.StateMachine.SendEvent("up");
        }

        public void CollectBtn_Up()
        {
            _collectBtn.StateMachine.SendEvent("up");
        }

        protected override void InitializeComponents()
        {
            _fakeBtn = _sceneObject.FindById<WidgetNode>("fakeBtn");
            _topHolder = _sceneObject.FindById<BoundsLayoutElementNode>("topHolder");
            _contentHolder = _sceneObject.FindById<BoundsLayoutElementNode>("contentHolder");
            _topPanel = _topHolder.FindById<ProjectionSizeNode>("topPanel");
            // The done and collect buttons are found under contentStates, and the got-it button
            // and reward text under statesCapsule, so each lookup depends on its parent having
            // been found first.
            _contentStates = _contentHolder.FindById<ControlNode>("contentStates");
            _statesCapsule = _topPanel.FindById<ControlNode>("statesCapsule");
            _doneBtn = _contentStates.FindById<ButtonNode>("doneBtn");
            _collectBtn = _contentStates.FindById<ButtonNode>("collectBtn");
            _gotItBtn = _statesCapsule.FindById<ButtonNode>("gotItBtn");
            _rewardTxt = _statesCapsule.FindById<BitmapTextNode>("rewardTxt");

            base.InitializeComponents();
        }
    }
    // class AlbumWalkthroughScreen
}
// namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Walkthrough
