/*
 * Shows the redemption history popup, with the user name, country and a day count in text nodes
 * and an avatar holder inside the avatar button. History rows go into a LoyaltyHistoryScrollArea
 * built over the item holder and the nine-patch scroll bar. Callers add rows through
 * AddItemsInScrollArea and then call CalculateScrollArea with a callback of their own.
 * ShowScrollBar switches the scroll bar states node to its visible state. The close button closes
 * the popup with None, and edit clicks go through EditButtonClicked.
 */
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Popups;
using System.Collections.Generic;
using Evtero.Fsm;

namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    [SceneResource("LoyaltyProgram/Popups/historyPopup.object", AsyncStates.Preload)]
    public class LoyaltyProgramRedeemHistoryPopup : PopupV3Layout<LoyaltyProgramHistoryPopupResult>
    {
        /// <summary>
        /// The avatar button is sent "dis", while the edit and close buttons are sent "disabled";
        /// each button needs its own state name.
        /// </summary>
        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";

            public const string HideScrollBar = "hideScrollBar";
            public const string ShowScrollBar = "showScrollBar";

            public const string Up = "up";
            public const string Dis = "dis";
            public const string Disabled = "disabled";
        }

        /// <summary>
        /// Stays null until OnInitialize, so the scroll methods must not be called before
        /// initialization.
        /// </summary>
        private LoyaltyHistoryScrollArea _scrollArea;

        protected ControlNode _historyPopupStates;
        protected LinearLayoutGroupNode _historyItemHolder;
        protected ControlNode _historyScrollBarStates;
        protected BitmapTextNode _userCountry;
        protected BitmapTextNode _userName;
        protected ButtonNode _historyAvatarBtn;
        protected ButtonNode _editBtn;
        protected BitmapTextNode _lastDays;
        protected ButtonNode _closeBtn;
        protected ContainerNode _scrollBarContainer;
        protected ContainerNode _historyAvatarHolder;
        protected WidgetNode _touchAreaScrollBar;
        protected NinePatchScrollBarNode _scrollBar;

        public event System.Action EditButtonClicked
        {
            add => _editBtn.Clicked += value;
            remove => _editBtn.Clicked -= value;
        }

        public LinearLayoutGroupNode ItemsHolder => _historyItemHolder;
        public ContainerNode AvatarHolder => _historyAvatarHolder;

        public LoyaltyProgramRedeemHistoryPopup(ContainerNode node) : base(node) { }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The scroll area wraps ItemsHolder and _scrollBar, so InitializeComponents must
            // already have resolved both nodes.
            _scrollArea = new LoyaltyHistoryScrollArea(
                Game, Size.Empty, ItemsHolder, _scrollBar, 0
            );

            // None is the result, so the caller can tell a plain close apart from whatever other
            // results the popup's result type allows.
            _closeBtn.Clicked += () => Close(LoyaltyProgramHistoryPopupResult.None);
        }

        /// <summary>
        /// The list is handed over unchanged; the scroll area decides how the rows are placed.
        /// </summary>
        public void AddItemsInScrollArea(IList<LoyaltyProgramRedeemHistoryItemUiControl> childrenUiControls)
        {
            _scrollArea.AddItemsInScrollArea(childrenUiControls);
        }
        /// <summary>
        /// The callback is passed through untouched, and the scroll area decides whether and when
        /// to invoke it.
        /// </summary>
        public void CalculateScrollArea(System.Action showScrollBar)
        {
            _scrollArea.CalculateScrollArea(showScrollBar);
        }
        public void ShowScrollBar()
        {
            HistoryScrollBarStates_ShowScrollBar();
        }

        public void SetUserFullName(string fullName)
        {
            _userName.TextRenderer.Text = fullName;
        }
        public void SetCountryName(string countryName)
        {
            _userCountry.TextRenderer.Text = countryName;
        }
        /// <summary>
        /// int.ToString gives plain digits with no grouping, so 30 shows as "30" and 1500 shows as
        /// "1500".
        /// </summary>
        public void SetLastDays(int number)
        {
            _lastDays.TextRenderer.Text = number.ToString();
        }

        public void HistoryPopupStates_Show()
        {
            _historyPopupStates.StateMachine.SendEvent(States.Show);
        }
        public void HistoryPopupStates_Hide()
        {
            _historyPopupStates.StateMachine.SendEvent(States.Hide);
        }
        public void HistoryScrollBarStates_HideScrollBar()
        {
            _historyScrollBarStates.StateMachine.SendEvent(States.HideScrollBar);
        }
        public void HistoryScrollBarStates_ShowScrollBar()
        {
            _historyScrollBarStates.StateMachine.SendEvent(States.ShowScrollBar);
        }
        public void HistoryAvatarBtn_Up()
        {
            _historyAvatarBtn.StateMachine.SendEvent(States.Up);
        }
        public void HistoryAvatarBtn_Dis()
        {
            _historyAvatarBtn.StateMachine.SendEvent(States.Dis);
        }
        public void EditBtn_Up()
        {
            _editBtn.StateMachine.SendEvent(States.Up);
        }
        public void EditBtn_Disabled()
        {
            _editBtn.StateMachine.SendEvent(States.Disabled);
        }
        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }
        public void CloseBtn_Disabled()
        {
            _closeBtn.StateMachine.SendEvent(States.Disabled);
        }

        /// <summary>
        /// Lookups are nested. The scroll bar states node is found before scrollBarContainer, the
        /// container before the touch area and the scroll bar, and the avatar button before its
        /// holder. The ids "CloseBtn" and "ScrollBar" are capitalised as written.
        /// </summary>
        protected override void InitializeComponents()
        {
            _historyPopupStates = _sceneObject.FindById<ControlNode>("historyPopupStates");
            _historyItemHolder = _historyPopupStates.FindById<LinearLayoutGroupNode>("historyItemHolder");
            _historyScrollBarStates = _historyPopupStates.FindById<ControlNode>("historyScrollBarStates");
            _userCountry = _historyPopupStates.FindById<BitmapTextNode>("userCountry");
            _userName = _historyPopupStates.FindById<BitmapTextNode>("userName");
            _historyAvatarBtn = _historyPopupStates.FindById<ButtonNode>("historyAvatarBtn");
            _editBtn = _historyPopupStates.FindById<ButtonNode>("editBtn");
            _lastDays = _historyPopupStates.FindById<BitmapTextNode>("lastDays");
            _closeBtn = _historyPopupStates.FindById<ButtonNode>("CloseBtn");
            _scrollBarContainer = _historyScrollBarStates.FindById<ContainerNode>("scrollBarContainer");
            _historyAvatarHolder = _historyAvatarBtn.FindById<ContainerNode>("historyAvatarHolder");
            _touchAreaScrollBar = _scrollBarContainer.FindById<WidgetNode>("touchAreaScrollBar");
            _scrollBar = _scrollBarContainer.FindById<NinePatchScrollBarNode>("ScrollBar");
            base.InitializeComponents();
        }
    }
}
