/*
 * Drives a loyalty-program redeem popup whose scene nodes are looked up by id in
 * InitializeComponents and kept in fields. Callers fill its text through the setters, subscribe to
 * button clicks through the events, and move it between visual states by sending named events to
 * the state machines on the popup, button and scroll-bar nodes. OnInitialize builds a scroll area
 * over the terms text and scroll bar, so it needs InitializeComponents to have filled those fields
 * first. Every member that touches a node field fails with a NullReferenceException until that
 * lookup has run.
 */
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Fsm;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    [SceneResource("LoyaltyProgram/Popups/redeemPopup.object", AsyncStates.Forget)]
    public class LoyaltyProgramRedeemPopup : PopupV3Layout<bool>
    {
        /// <summary>
        /// Created in OnInitialize and null before it, so CalculateScrollArea must not be called
        /// earlier.
        /// </summary>
        private LoyaltyTermsAndConditionsScrollArea _scrollArea;

        /// <inheritdoc cref="ControlNode"/>
        protected ControlNode _redeemPopupStates;

        /// <inheritdoc cref="BitmapTextNode"/>
        protected BitmapTextNode _balance;

        /// <inheritdoc cref="ButtonNode"/>
        protected ButtonNode _redeemBackToBtn;

        /// <inheritdoc cref="ContainerNode"/>
        protected ContainerNode _brandImageHolder;

        /// <inheritdoc cref="ButtonNode"/>
        protected ButtonNode _redeemTermsBtn;

        /// <inheritdoc cref="ButtonNode"/>
        protected ButtonNode _redeemCancelBtn;

        /// <inheritdoc cref="ButtonNode"/>
        protected ButtonNode _redeemBtn;

        /// <inheritdoc cref="BitmapTextNode"/>
        protected BitmapTextNode _togaPrice;

        /// <inheritdoc cref="MultilineBitmapTextNode"/>
        protected MultilineBitmapTextNode _description;

        /// <inheritdoc cref="MultilineBitmapTextNode"/>
        protected MultilineBitmapTextNode _title;

        /// <inheritdoc cref="LinearLayoutGroupNode"/>
        protected LinearLayoutGroupNode _rewardHolder;

        /// <inheritdoc cref="RasterizerNode"/>
        protected RasterizerNode _clipSize;

        /// <inheritdoc cref="ControlNode"/>
        protected ControlNode _scrollBarStates;

        /// <inheritdoc cref="MultilineBitmapTextNode"/>
        protected MultilineBitmapTextNode _terms;

        /// <inheritdoc cref="ContainerNode"/>
        protected ContainerNode _scrollBarContainer;

        /// <inheritdoc cref="WidgetNode"/>
        protected WidgetNode _touchAreaScrollBar;

        /// <inheritdoc cref="NinePatchScrollBarNode"/>
        protected NinePatchScrollBarNode _scrollBar;

        /// <summary>
        /// Reward Holder
        /// </summary>
        public LinearLayoutGroupNode RewardHolder => _rewardHolder;

        /// <summary>
        /// Brand Image Holder
        /// </summary>
        public ContainerNode BrandImageHolder => _brandImageHolder;


        /// <summary>
        /// The add and remove accessors hand the delegate straight to the button's Clicked event,
        /// so the popup keeps no handler list of its own. Subscribing before InitializeComponents
        /// has assigned _redeemBtn throws, and unsubscribing needs the same delegate instance that
        /// was added.
        /// </summary>
        public event System.Action Redeem
        {
            add => _redeemBtn.Clicked += value;
            remove => _redeemBtn.Clicked -= value;
        }

        /// <summary>
        /// Forwards to the cancel button's Clicked in the same way as Redeem.
        /// </summary>
        public event System.Action Cancel
        {
            add => _redeemCancelBtn.Clicked += value;
            remove => _redeemCancelBtn.Clicked -= value;
        }

        /// <summary>
        /// Forwards to the terms button, which callers can pair with RedeemTermsIntro to show the
        /// terms view.
        /// </summary>
        public event System.Action RedeemTerms
        {
            add => _redeemTermsBtn.Clicked += value;
            remove => _redeemTermsBtn.Clicked -= value;
        }
        /// <summary>
        /// Forwards to the back button, which callers can pair with RedeemTermsOutro to leave the
        /// terms view.
        /// </summary>
        public event System.Action RedeemTermsBack
        {
            add => _redeemBackToBtn.Clicked += value;
            remove => _redeemBackToBtn.Clicked -= value;
        }


        public LoyaltyProgramRedeemPopup(ContainerNode node) : base(node) {}
        protected override void OnInitialize()
        {
            base.OnInitialize();
            // The scroll area receives the game, the terms text node and the scroll bar node; both
            // nodes must already be found.
            _scrollArea = new LoyaltyTermsAndConditionsScrollArea(Game,_terms,_scrollBar,0);
        }

        /// <summary>
        /// Event names sent to several state machines. "up" and "disabled" go to every button, and
        /// "outro" is used both by the synchronous send and by OutroAsync.
        /// </summary>
        public static class States {
            public const string Intro = "intro";
            public const string Static = "static";
            public const string Outro = "outro";
            public const string Empty = "empty";
            public const string IntroTerms = "introTerms";
            public const string OutroTerms = "outroTerms";
            public const string Up = "up";
            public const string Disabled = "disabled";
            public const string NoBtn = "noBtn";
            public const string HideScrollBar = "hideScrollBar";
            public const string ShowScrollBar = "showScrollBar";
        }

        public void SetTitle(string title)
        {
            // ToUpperInvariant makes the casing independent of the current culture; a null title
            // throws here.
            _title.TextBlockRenderer.Text = title.ToUpperInvariant();
        }

        public void SetDescription(string description)
        {
            _description.TextBlockRenderer.Text = description;
        }

        /// <summary>
        /// Only sets the text; call CalculateScrollArea afterwards so the scroll area can use the
        /// new content.
        /// </summary>
        public void SetTermsAndConditions(string termsAndConditions)
        {
            _terms.TextRenderer.Text = termsAndConditions;
        }

        public void SetTogaTokensPrice(long togaPrice)
        {
            // Price and balance share the same formatting extension, so both are shown in one
            // style.
            _togaPrice.TextRenderer.Text = togaPrice.ToCommaSeparatedString();
        }

        public void SetTogaTokensBalance(long balance)
        {
            _balance.TextRenderer.Text = balance.ToCommaSeparatedString();
        }

        public Task OutroAsync(CancellationToken cancellationToken)
        {
            // Posts the same "outro" event as RedeemPopupStates_Outro, but returns a Task the
            // caller can await; the token goes both to the post and to WithCancellation.
            return _redeemPopupStates.PostStateMachineEventAsync(States.Outro, cancellationToken).WithCancellation(cancellationToken);
        }

        public void DisplayTermsAndConditionsButton()
        {
            RedeemTermsBtn_Up();
        }

        public void RedeemTermsIntro()
        {
            RedeemPopupStates_IntroTerms();
        }

        public void RedeemTermsOutro()
        {
            RedeemPopupStates_OutroTerms();
        }

        public void CalculateScrollArea()
        {
            // Passes the show method as a callback, so the scroll area decides whether the scroll
            // bar is shown.
            _scrollArea.CalculateScrollArea(ScrollBarStates_ShowScrollBar);
        }

        public void EnableButtons()
        {
            // Sets the Disabled property instead of sending the "disabled" state event, and
            // affects only the redeem and cancel buttons; the terms and back buttons keep their
            // state.
            _redeemBtn.Disabled = false;
            _redeemCancelBtn.Disabled = false;
        }

        public void DisableButtons()
        {
            _redeemBtn.Disabled = true;
            _redeemCancelBtn.Disabled = true;
        }

        public override bool OnNavigateBack() => true;

        /// <summary>
        /// SendEvent returns nothing, so nothing can wait for the transition here; OutroAsync is
        /// the awaitable path for the outro.
        /// </summary>
        public void RedeemPopupStates_Intro()
        {
            _redeemPopupStates.StateMachine.SendEvent(States.Intro);
        }

        public void RedeemPopupStates_Static()
        {
            _redeemPopupStates.StateMachine.SendEvent(States.Static);
        }

        public void RedeemPopupStates_Outro()
        {
            _redeemPopupStates.StateMachine.SendEvent(States.Outro);
        }

        public void RedeemPopupStates_Empty()
        {
            _redeemPopupStates.StateMachine.SendEvent(States.Empty);
        }
        
        /// <summary>
        /// Used by RedeemTermsIntro; RedeemPopupStates_OutroTerms is its counterpart.
        /// </summary>
        public void RedeemPopupStates_IntroTerms()
        {
            _redeemPopupStates.StateMachine.SendEvent(States.IntroTerms);
        }

        public void RedeemPopupStates_OutroTerms()
        {
            _redeemPopupStates.StateMachine.SendEvent(States.OutroTerms);
        }

        /// <summary>
        /// Each button method sends its event only to that button's own state machine.
        /// </summary>
        public void RedeemBackToBtn_Up()
        {
            _redeemBackToBtn.StateMachine.SendEvent(States.Up);
        }

        public void RedeemBackToBtn_Disabled()
        {
            _redeemBackToBtn.StateMachine.SendEvent(States.Disabled);
        }

        public void RedeemTermsBtn_NoBtn()
        {
            _redeemTermsBtn.StateMachine.SendEvent(States.NoBtn);
        }

        public void RedeemTermsBtn_Up()
        {
            _redeemTermsBtn.StateMachine.SendEvent(States.Up);
        }

        public void RedeemTermsBtn_Disabled()
        {
            _redeemTermsBtn.StateMachine.SendEvent(States.Disabled);
        }

        public void RedeemCancelBtn_Up()
        {
            _redeemCancelBtn.StateMachine.SendEvent(States.Up);
        }

        public void RedeemCancelBtn_Disabled()
        {
            _redeemCancelBtn.StateMachine.SendEvent(States.Disabled);
        }

        public void RedeemBtn_Up()
        {
            _redeemBtn.StateMachine.SendEvent(States.Up);
        }

        public void RedeemBtn_Disabled()
        {
            _redeemBtn.StateMachine.SendEvent(States.Disabled);
        }

        /// <summary>
        /// Reverses ScrollBarStates_ShowScrollBar. CalculateScrollArea does not pass this method to
        /// the scroll area, so a caller has to call it directly.
        /// </summary>
        public void ScrollBarStates_HideScrollBar()
        {
            _scrollBarStates.StateMachine.SendEvent(States.HideScrollBar);
        }

        public void ScrollBarStates_ShowScrollBar()
        {
            _scrollBarStates.StateMachine.SendEvent(States.ShowScrollBar);
        }

        protected override void InitializeComponents()
        {
            // The popup state node and the balance come from the scene root. The other nodes are
            // searched inside redeemPopupStates, so this lookup must stay first.
            _redeemPopupStates = _sceneObject.FindById<ControlNode>("redeemPopupStates");
            _balance = _sceneObject.FindById<BitmapTextNode>("balance");
            _redeemBackToBtn = _redeemPopupStates.FindById<ButtonNode>("redeemBackToBtn");
            _brandImageHolder = _redeemPopupStates.FindById<ContainerNode>("brandImageHolder");
            _redeemTermsBtn = _redeemPopupStates.FindById<ButtonNode>("redeemTermsBtn");
            _redeemCancelBtn = _redeemPopupStates.FindById<ButtonNode>("redeemCancelBtn");
            _redeemBtn = _redeemPopupStates.FindById<ButtonNode>("redeemBtn");
            _togaPrice = _redeemPopupStates.FindById<BitmapTextNode>("togaPrice");
            _description = _redeemPopupStates.FindById<MultilineBitmapTextNode>("description");
            _title = _redeemPopupStates.FindById<MultilineBitmapTextNode>("title");
            _rewardHolder = _redeemPopupStates.FindById<LinearLayoutGroupNode>("rewardHolder");
            _clipSize = _redeemPopupStates.FindById<RasterizerNode>("clipSize");
            _scrollBarStates = _redeemPopupStates.FindById<ControlNode>("scrollBarStates");
            // Terms text sits under the clip rasterizer, which must be found on the line above.
            _terms = _clipSize.FindById<MultilineBitmapTextNode>("terms");
            _scrollBarContainer = _scrollBarStates.FindById<ContainerNode>("scrollBarContainer");
            // Both scroll-bar nodes are searched inside scrollBarContainer, which is itself inside
            // scrollBarStates, so these lookups keep that order.
            _touchAreaScrollBar = _scrollBarContainer.FindById<WidgetNode>("touchAreaScrollBar");
            _scrollBar = _scrollBarContainer.FindById<NinePatchScrollBarNode>("ScrollBar");
            // Runs the base initialization only after every field here is assigned.
            base.InitializeComponents();
        }
    }
}
