/*
 * Drives a board game's mission card popup through the state machines of its scene nodes.
 * InitializeComponents finds the card and looks up every other node under the card's content node.
 * OnInitialize wires the buttons: start closes the popup with StartMission, and the skip-card
 * buttons only raise events for the owner to act on. InitializeData fills the mission name,
 * progress, skip count and tooltip. The remaining methods mostly send one state event, to the card
 * (regular, mega, crumble), to the content (content, skip, buySkip, email) or to the e-mail
 * widgets.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.InfinityChallenge;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission
{
    /// <summary>
    /// A board game's mission card: the mission's name and progress, the skip cards the user holds
    /// (use one, or buy more in the buy state), the regular or mega look, and the e-mail content
    /// that the fill-e-mail mission shows. Its button starts the mission and closes the popup.
    /// </summary>
    [SceneResource("{1}/MissionPopup/sceneMissionPopup.object")]
    public class InfinityChallengeMissionPopup : PopupV3<InfinityChallengeMissionPopupCloseResult>, IInfinityChallengeMissionPopup
    {
        /// <summary>
        /// Event names sent to node state machines. Each name only has an effect on a node whose
        /// scene defines that state.
        /// </summary>
        public static class States
        {
            public const string Regular = "regular";
            public const string Mega = "mega";
            public const string Content = "content";
            public const string Skip = "skip";
            public const string BuySkip = "buySkip";
            public const string Crumble = "crumble";
            public const string Email = "email";
            public const string Text = "text";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string Show = "show";
            public const string Hide = "hide";
        }

        protected readonly IChallengesImageManager ImageManager;

        protected ControlNode _card;
        protected ControlNode _content;
        protected BitmapTextNode _missionNameTxt;
        protected BitmapTextNode _progressTxt;
        protected BitmapTextNode _skipCardsCountTxt;
        protected BitmapTextNode _skipCardsPriceTxt;
        protected ControlNode _tooltip;
        protected ButtonNode _startBtn;
        protected ButtonNode _useSkipCardBtn;
        protected ButtonNode _buySkipCardBtn;
        protected ButtonNode _submitBtn;
        protected AbstractTextEditNode _emailTextfield;
        protected WidgetNode _emailAddress;
        protected ControlNode _errorMsg;

        /// <summary>
        /// Raised from the skip buttons. The popup neither changes the count nor closes; the owner
        /// calls UpdateSkipCardCount or a state switch afterwards.
        /// </summary>
        public event Action UseSkipCardClicked;
        public event Action BuySkipCardClicked;

        public InfinityChallengeMissionPopup(ContainerNode node, IChallengesImageManager imageManager)
            : base(node)
        {
            ImageManager = imageManager;
        }

        /// <summary>
        /// The card has no fade of its own.
        /// </summary>
        public virtual float? FadeAmount => null;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Closing with StartMission is how the owner learns the mission was started;
            // ClosePopup closes with None instead.
            _startBtn.Clicked += () => Close(new InfinityChallengeMissionPopupCloseResult(InfinityChallengeMissionPopupCloseAction.StartMission));
            _useSkipCardBtn.Clicked += () => UseSkipCardClicked?.Invoke();
            _buySkipCardBtn.Clicked += () => BuySkipCardClicked?.Invoke();
        }

        public virtual void InitializeData(MissionInfo missionInfo, int skipMissionCardsCount, bool showTooltip = false)
        {
            _missionNameTxt.TextRenderer.Text = missionInfo.Name;
            // Progress and target are shown as "progress/target", each formatted with the
            // comma-separated helper.
            _progressTxt.TextRenderer.Text = $"{missionInfo.Progress.ToCommaSeparatedString()}/{missionInfo.Value.ToCommaSeparatedString()}";
            UpdateSkipCardCount(skipMissionCardsCount);
            // The tooltip gets an explicit show or hide event on every call, so a repeated
            // InitializeData can turn it off again.
            _tooltip.StateMachine.SendEvent(showTooltip ? States.Show : States.Hide);
        }

        public void UpdateSkipCardCount(int skipMissionCardsCount)
        {
            // Invariant culture keeps the digits free of locale-specific formatting.
            _skipCardsCountTxt.TextRenderer.Text = skipMissionCardsCount.ToString(CultureInfo.InvariantCulture);
            // A count of zero or below disables the use button, e.g. 0 shows "0" with the button
            // disabled, and 2 enables it.
            _useSkipCardBtn.Disabled = skipMissionCardsCount <= 0;
        }

        public void DisableButton() => _startBtn.Disabled = true;

        public void EnableButton() => _startBtn.Disabled = false;

        /// <summary>
        /// Ends when the card's crumble state has played.
        /// </summary>
        public Task CrumbleCard() => _card.PostStateMachineEventAsync(States.Crumble);

        public void ClosePopup() => Close(new InfinityChallengeMissionPopupCloseResult(InfinityChallengeMissionPopupCloseAction.None));

        public void SwitchToContentState() => _content.StateMachine.SendEvent(States.Content);

        public void SwitchToMegaState() => _card.StateMachine.SendEvent(States.Mega);

        public void SwitchToRegularState() => _card.StateMachine.SendEvent(States.Regular);

        public void SwitchToSkipState() => _content.StateMachine.SendEvent(States.Skip);

        /// <summary>
        /// The price text is set before the state switch, so the buy-skip state appears with the
        /// cost already filled in.
        /// </summary>
        public void SwitchToBuySkipState(SkipCardCurrencyInfo currencyInfo)
        {
            _skipCardsPriceTxt.TextRenderer.Text = currencyInfo.Cost.ToCommaSeparatedString();
            _content.StateMachine.SendEvent(States.BuySkip);
        }

        public void Content_Email() => _content.StateMachine.SendEvent(States.Email);

        public void EmailAddress_Text() => _emailAddress.StateMachine.SendEvent(States.Text);

        public void SubmitBtn_Up() => _submitBtn.StateMachine.SendEvent(States.Up);

        public void SubmitBtn_Dis() => _submitBtn.StateMachine.SendEvent(States.Dis);

        public void ErrorMsg_EmailWarningShow() => _errorMsg.StateMachine.SendEvent(States.Show);

        public void ErrorMsg_EmailWarningHide() => _errorMsg.StateMachine.SendEvent(States.Hide);

        protected override void InitializeComponents()
        {
            _card = _sceneObject.FindById<ControlNode>("card");
            // The remaining nodes are searched only under content, so their ids must sit inside
            // the content node of the scene.
            _content = _card.FindById<ControlNode>("content");
            _missionNameTxt = _content.FindById<BitmapTextNode>("missionNameTxt");
            _progressTxt = _content.FindById<BitmapTextNode>("progressTxt");
            _skipCardsCountTxt = _content.FindById<BitmapTextNode>("skipCardsCountTxt");
            _skipCardsPriceTxt = _content.FindById<BitmapTextNode>("skipCardsPriceTxt");
            _tooltip = _content.FindById<ControlNode>("tooltip");
            _startBtn = _content.FindById<ButtonNode>("startBtn");
            _useSkipCardBtn = _content.FindById<ButtonNode>("useSkipCardBtn");
            _buySkipCardBtn = _content.FindById<ButtonNode>("buySkipCardBtn");
            _submitBtn = _content.FindById<ButtonNode>("submitBtn");
            _emailTextfield = _content.FindById<AbstractTextEditNode>("emailTextfield");
            _emailAddress = _content.FindById<WidgetNode>("emailAddress");
            _errorMsg = _content.FindById<ControlNode>("errorMsg");
            // Runs after the lookups so the base sees the fields already set; OnInitialize then
            // relies on these buttons to attach its handlers.
            base.InitializeComponents();
        }
    }
}
