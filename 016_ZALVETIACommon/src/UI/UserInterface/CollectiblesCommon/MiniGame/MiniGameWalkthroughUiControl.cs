/*
 * Shows a five-page walkthrough popup whose pages are switched by posting "pageN" events to the
 * pages node's state machine. InitializeComponents looks up the scene nodes, OnInitialize wires
 * the back, next and close buttons, and PostInitialize fills in the reward amount. Every page
 * change goes through the PageIndex setter, which enables or disables the back and next buttons.
 */
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame
{
    [DynamicSceneResource("{FourKingdoms}/MiniGameWalkthrough/scene.object", SceneAspect.Size1280_720)]
    public class MiniGameWalkthroughUiControl : PopupV3Layout<Unit>
    {
        /// <summary>
        /// Pages are numbered from 1, so the valid range is 1 to 5, matching the page1 to page5
        /// events.
        /// </summary>
        private const int MaxPageIndex = 5;
        private int _pageIndex = 1;

        protected ControlNode _pages;
        protected ButtonNode _backBtn;
        protected ButtonNode _nextBtn;
        protected ButtonNode _closeBtn;
        protected BitmapTextNode _miniGameRewardTxt;

        public MiniGameWalkthroughUiControl(ContainerNode node)
            : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _nextBtn.Clicked += ShowNextPage;
            _backBtn.Clicked += ShowPrevPage;
            _closeBtn.Clicked += Close;

            // The walkthrough opens on page 1, the value _pageIndex starts with, so there is no
            // earlier page to go back to.
            BackBtn_Dis();
        }

        public void PostInitialize(long coinsAmount)
        {
            // This relies on _miniGameRewardTxt, which InitializeComponents assigns.
            _miniGameRewardTxt.TextRenderer.Text = coinsAmount.ToCommaSeparatedString();
        }

        private void ShowNextPage()
        {
            // An index past the last page is not stored, so the event re-posts the current page.
            // For example, 5 + 1 = 6 leaves the index at 5 and posts page5.
            PageIndex++;
            _pages.PostStateMachineEvent("page" + PageIndex);
        }

        private void ShowPrevPage()
        {
            PageIndex--;
            _pages.PostStateMachineEvent("page" + PageIndex);
        }

        private int PageIndex
        {
            set
            {
                // Buttons are updated from the requested value before the range check. Reaching 5
                // disables next, reaching 1 disables back, and 2 to 4 enables both, so leaving an
                // end page turns its button back on: going from 5 to 4 enables next.
                if (value == MaxPageIndex)
                {
                    NextBtn_Dis();
                }
                if (value == 1)
                {
                    BackBtn_Dis();
                }

                if (value > 1 && value < MaxPageIndex)
                {
                    NextBtn_Up();
                    BackBtn_Up();
                }

                // Requests such as 0 or 6 change no button and are dropped.
                if (value >= 1 && value <= MaxPageIndex)
                {
                    _pageIndex = value;
                }
            }
            get { return _pageIndex; }
        }

        public static class States
        {
            public const string Page1 = "page1";
            public const string Page2 = "page2";
            public const string Page3 = "page3";
            public const string Page4 = "page4";
            public const string Page5 = "page5";
            public const string Up = "up";
            public const string Dis = "dis";
        }

        public void Pages_Page1()
        {
            _pages.StateMachine.SendEvent("page1");
        }

        public void Pages_Page2()
        {
            _pages.StateMachine.SendEvent("page2");
        }

        public void Pages_Page3()
        {
            _pages.StateMachine.SendEvent("page3");
        }

        public void Pages_Page4()
        {
            _pages.StateMachine.SendEvent("page4");
        }

        public void Pages_Page5()
        {
            _pages.StateMachine.SendEvent("page5");
        }

        public void BackBtn_Up()
        {
            _backBtn.StateMachine.SendEvent("up");
        }

        public void BackBtn_Dis()
        {
            _backBtn.StateMachine.SendEvent("dis");
        }

        public void NextBtn_Up()
        {
            _nextBtn.StateMachine.SendEvent("up");
        }

        public void NextBtn_Dis()
        {
            _nextBtn.StateMachine.SendEvent("dis");
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent("up");
        }

        protected override void InitializeComponents()
        {
            // _pages is found first because the reward text is looked up inside it.
            // base.InitializeComponents runs after all fields are set.
            _pages = _sceneObject.FindById<ControlNode>("pages");
            _backBtn = _sceneObject.FindById<ButtonNode>("backBtn");
            _nextBtn = _sceneObject.FindById<ButtonNode>("nextBtn");
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            _miniGameRewardTxt = _pages.FindById<BitmapTextNode>("miniGameRewardTxt");

            base.InitializeComponents();
        }
    }
}
