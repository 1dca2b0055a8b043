/*
 * Walkthrough popup that steps through six content pages by sending page events to one state
 * machine. The current page lives in PageIndex, whose setter ignores values outside 1 to
 * MaxPageIndex, and a dictionary maps each page number to the method that shows it. OnInitialize
 * shows page 1 and hooks the next button and the fake button; the fake button advances until the
 * last page and then closes the popup with no result.
 */
using System;
using System.Collections.Generic;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Popups;

namespace ZALVETIA.Common.UI.Model.DragonRun.Popups
{
    [SceneResource("DragonRun/Walkthrough/walkthrough.object")]
    public class DragonRunWalkthroughUiControl : PopupV3Layout<Evtero.Unit>
    {
        /// <summary>
        /// Must equal the highest key in _pageStates, since every value the setter accepts is
        /// looked up there.
        /// </summary>
        private int MaxPageIndex = 6;

        private int _pageIndex = 1;

        private Dictionary<int, Action> _pageStates;

        private int PageIndex
        {
            get => _pageIndex;

            set
            {
                // Out-of-range values are dropped silently, so at page 6 PageIndex++ leaves the
                // index at 6.
                if (value >= 1 && value <= MaxPageIndex)
                {
                    _pageIndex = value;
                }
            }
        }

        protected ButtonNode _fakeBtn;

        protected BoundsLayoutElementNode _contentHolder;

        protected ControlNode _contentStates;

        protected ButtonNode _nextBtn;

        protected ButtonNode _closeBtn;

        public DragonRunWalkthroughUiControl(ContainerNode node)
            : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Keys 1 to 6 must cover the range the PageIndex setter allows; a missing key would
            // throw KeyNotFoundException on lookup.
            _pageStates = new Dictionary<int, Action>
            {
                { 1, ContentStates_Page1 },
                { 2, ContentStates_Page2 },
                { 3, ContentStates_Page3 },
                { 4, ContentStates_Page4 },
                { 5, ContentStates_Page5 },
                { 6, ContentStates_Page6 }
            };

            // The buttons are used here, so InitializeComponents must already have resolved them.
            _nextBtn.Clicked += ShowNextPage;
            _fakeBtn.Clicked += OnFakeClick;
            _pageStates[PageIndex]();
        }

        /// <summary>
        /// Because the setter caps the index, a next click on page 6 resends the page6 event
        /// instead of moving past it.
        /// </summary>
        private void ShowNextPage()
        {
            PageIndex++;
            _pageStates[PageIndex]();
        }

        /// <summary>
        /// On pages 1 to 5 this advances like the next button; on page 6 it closes the popup with
        /// Evtero.Unit.Nothing.
        /// </summary>
        private void OnFakeClick()
        {
            if (PageIndex < MaxPageIndex)
            {
                ShowNextPage();
            }
            else
            {
                Close(Evtero.Unit.Nothing);
            }
        }

        public void FakeBtn_Up()
        {
            _fakeBtn.StateMachine.SendEvent("up");
        }

        public void ContentStates_Init()
        {
            _contentStates.StateMachine.SendEvent(States.Init);
        }

        public void ContentStates_Page1()
        {
            _contentStates.StateMachine.SendEvent(States.Page1);
        }

        public void ContentStates_Page2()
        {
            _contentStates.StateMachine.SendEvent(States.Page2);
        }

        public void ContentStates_Page3()
        {
            _contentStates.StateMachine.SendEvent(States.Page3);
        }

        public void ContentStates_Page4()
        {
            _contentStates.StateMachine.SendEvent(States.Page4);
        }

        public void ContentStates_Page5()
        {
            _contentStates.StateMachine.SendEvent(States.Page5);
        }

        public void ContentStates_Page6()
        {
            _contentStates.StateMachine.SendEvent(States.Page6);
        }

        public void NextBtn_Up()
        {
            _nextBtn.StateMachine.SendEvent("up");
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent("up");
        }

        protected override void InitializeComponents()
        {
            // Each lookup searches inside the node found just before it, so contentHolder must be
            // found before contentStates, and contentStates before the two buttons. All of them
            // are resolved before the base initialisation runs.
            _fakeBtn = _sceneObject.FindById<ButtonNode>("fakeBtn");
            _contentHolder = _sceneObject.FindById<BoundsLayoutElementNode>("contentHolder");
            _contentStates = _contentHolder.FindById<ControlNode>("contentStates");
            _nextBtn = _contentStates.FindById<ButtonNode>("nextBtn");
            _closeBtn = _contentStates.FindById<ButtonNode>("CloseBtn");
            base.InitializeComponents();
        }

        public static class States
        {
            public const string Up = "up";

            public const string Init = "init";

            public const string Page1 = "page1";

            public const string Page2 = "page2";

            public const string Page3 = "page3";

            public const string Page4 = "page4";

            public const string Page5 = "page5";

            public const string Page6 = "page6";
        }
    }
}
