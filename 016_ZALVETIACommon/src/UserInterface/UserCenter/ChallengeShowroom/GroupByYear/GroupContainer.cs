/*
 * Hosts one year's challenge content inside a badge node driven by a state machine. PostInitialize
 * records the year index and parents the content under the challenge holder. OnInitialize wires
 * touch handling and hide-state tracking, so both must run before swipes or Hidden are reported.
 * Left and right swipes on the holder are re-raised as SwipeContent, and HideContentAsync posts
 * the 'hide' event that GroupChallengeContainer awaits before detaching the container.
 */
using System;
using System.Threading.Tasks;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Input;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Fsm;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom.GroupByYear
{
    //group
    //    BadgeState
    //        HIDE
    //        STATIC
    //        DOWN
    //        UP

    [SceneResource("ChallengeShowroom/ShowroomPopup/GroupSceneBadges.object")]
    public class GroupContainer : UiControl, IGroupContainer
    {
        public event Action<SwipeDirection> SwipeContent;
        /// <summary>
        /// Raised when the badge state machine leaves its 'hide' state, not when it enters it.
        /// </summary>
        public event Action Hidden;
        /// <summary>
        /// GroupChallengeContainer compares this with the current group's index to pick the up or
        /// down badge event.
        /// </summary>
        public int YearIndex { get; private set; }

        private IGroupContent _groupContent;

        protected ControlNode _badgeState;
        ///NOTE: WidgetNode is used here specifically.
        /// If ContainerNode is used (as in c# classes declaration), then events associated to SceneObject won't fire
        /// as per hit detection behavior.
        protected WidgetNode _challengeHolder;

        public GroupContainer(AbstractNode rootNode) 
            : base(rootNode)
        {
        }

        public void PostInitialize(int yearIndex, IGroupContent groupContent)
        {
            _groupContent = groupContent;

            YearIndex = yearIndex;

            _challengeHolder.AddChild(_groupContent.Root);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _challengeHolder.TouchEvent += OnTouchChallengeHolder;
            _badgeState.StateMachine.FindStateById("hide").Exited += OnExited;
        }

        private void OnExited()
        {
            Hidden?.Invoke();
        }

        private void OnTouchChallengeHolder(AbstractNode sceneObject, AbstractTouchEvent abstractTouchEvent)
        {
            // Touches that are not swipes are ignored.
            var swipeEvent = abstractTouchEvent as SwipeEvent;
            if (swipeEvent != null)
            {
                ProcessTouchChallengeHolder(swipeEvent);
            }
        }

        /// <summary>
        /// Left and right swipes are forwarded and reported as handled; any other direction returns
        /// false. Overrides can change which directions count.
        /// </summary>
        protected virtual bool ProcessTouchChallengeHolder(SwipeEvent swipeEvent)
        {
            switch (swipeEvent.Direction)
            {
                case SwipeDirection.Left:
                case SwipeDirection.Right:
                    SwipeContent?.Invoke(swipeEvent.Direction);

                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Direct cast of the content given to PostInitialize; a mismatched type throws
        /// InvalidCastException.
        /// </summary>
        public T GetGroupContent<T>() where T : IGroupContent
        {
            return (T) _groupContent;
        }

        public Task HideContentAsync()
        {
            return _badgeState.PostStateMachineEventAsync("hide");
        }

        #region Overrides of DisposableBase

        /// <summary>
        /// Disposes the content attached in PostInitialize, so PostInitialize must have run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _groupContent.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Each one-line method sends a fixed event to the badge state machine; the strings match
        /// the States constants.
        /// </summary>
        public void BadgeState_Init() { _badgeState.StateMachine.SendEvent("init"); }
        public void BadgeState_Down() { _badgeState.StateMachine.SendEvent("down"); }
        public void BadgeState_Up() { _badgeState.StateMachine.SendEvent("up"); }
        public void BadgeState_Hide() { _badgeState.StateMachine.SendEvent("hide"); }
        public void BadgeState_Static() { _badgeState.StateMachine.SendEvent("static"); }
        public void BadgeState_Left() { _badgeState.StateMachine.SendEvent("left"); }
        public void BadgeState_Right() { _badgeState.StateMachine.SendEvent("right"); }

        protected override void InitializeComponents()
        {
            _badgeState = _sceneObject.FindById<ControlNode>("badgeState");
            // Looked up inside badgeState, so it must follow that lookup.
            _challengeHolder = _badgeState.FindById<WidgetNode>("ChallengeHolder");

            base.InitializeComponents();
        }

        public static class States
        {
            public const string Init = "init";
            public const string Down = "down";
            public const string Up = "up";
            public const string Hide = "hide";
            public const string Static = "static";
            public const string Left = "left";
            public const string Right = "right";
        }
    }
}
