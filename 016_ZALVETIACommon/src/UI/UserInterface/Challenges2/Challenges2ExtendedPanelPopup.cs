/*
 * Drives a popup whose nodes come from a scene object: InitializeComponents looks up every node by
 * id, mostly beneath the "popupStates" node, and OnInitialize turns clicks on the play and info
 * buttons into the two public events. Callers fill in the point counts as text and can reparent
 * the progress bar holder into a horizontal scroll area with AddScrollArea. The remaining public
 * methods each send one named event from States to one node's state machine, so the caller chooses
 * which part of the popup shows, enters or leaves, and in what order. Every field stays null until
 * InitializeComponents has run.
 */
using System;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Renderers;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2
{
    [SceneResource("DailyQuests/BattlePassPopups/scene.object", AsyncStates.None)]
    public class Challenges2ExtendedPanelPopup : PopupV3Layout<Unit>
    {
        /// <summary>
        /// _popupStates is found on the scene object; each state node declared after it through
        /// _infoBtnStates is found beneath it.
        /// </summary>
        protected ControlNode _popupStates;
        protected ControlNode _backgroundStates;
        protected ControlNode _basicTitleStates;
        protected ControlNode _titleStates;
        protected ControlNode _playBtnStates;
        protected ControlNode _closeBtnStates;
        protected ControlNode _progressContentStates;
        protected ControlNode _primeTitleStates;
        protected ControlNode _innerShadowStates;
        protected ControlNode _primeLogoStates;
        protected ControlNode _infoBtnStates;
        /// <summary>
        /// Both text nodes live under _backgroundStates and are written only by SetTargetPoints and
        /// SetCurrentPoints.
        /// </summary>
        protected BitmapTextNode _targetPointsTxt;
        protected BitmapTextNode _currentPointsTxt;
        protected ButtonNode _playBtn;
        protected ButtonNode _closeBtn;
        /// <summary>
        /// Held as a RasterizerNode but handed out as a ContainerNode through ContentPlaceholder,
        /// the node AddScrollArea detaches the progress bar holder from.
        /// </summary>
        protected RasterizerNode _contentHolder;
        protected ContainerNode _scrollPlaceholder;
        /// <summary>
        /// Found under _primeTitleStates, not under _popupStates, and driven only by the Purchased
        /// and Unpurchased events.
        /// </summary>
        protected ControlNode _primeUpgradeStates;
        protected ButtonNode _infoBtn;
        protected ContainerNode _infoTooltip_placeholder;

        /// <summary>
        /// Found inside _contentHolder; after AddScrollArea it sits inside the new scroll area
        /// instead.
        /// </summary>
        protected ContainerNode _progressBarHolder;
        public ContainerNode ProgressBarHolder => _progressBarHolder;
        
        public ContainerNode ScrollPlaceholder => _scrollPlaceholder;

        public ContainerNode ContentPlaceholder => _contentHolder;
        
        public ContainerNode TooltipHolder => _infoTooltip_placeholder;
        
        protected ContainerNode _paymentButtonHolder;
        public ContainerNode PaymentButtonHolder => _paymentButtonHolder;

        /// <summary>
        /// Raised only from the play button's Clicked handler, with no arguments.
        /// </summary>
        public event Action VideoButtonClickedEvent;
        
        public event Action InfoButtonClickedEvent;

        public Challenges2ExtendedPanelPopup (ContainerNode node) : base (node) {}

        protected override void OnInitialize ()
        {
            // The base setup runs before the click handlers are attached.
            base.OnInitialize ();

            // The null-conditional invoke makes a click with no subscribers a no-op rather than an
            // error.
            _playBtn.Clicked += () =>
            {
                VideoButtonClickedEvent?.Invoke();
            };

            _infoBtn.Clicked += () =>
            {
                InfoButtonClickedEvent?.Invoke();
            };
        }

        public void SetCurrentPoints (int points)
        {
            // Plain int formatting, so 1500 shows as "1500" with no group separators.
            _currentPointsTxt.TextLineRenderer.Text = points.ToString();
        }
        
        public void SetTargetPoints (int points)
        {
            _targetPointsTxt.TextLineRenderer.Text = points.ToString();
        }

        /// <summary>
        /// Moves the progress bar holder out of the content holder and into a new horizontal scroll
        /// area, which is placed in the scroll placeholder. Call this once: a second call would try to remove a
        /// holder that is no longer a child of the content holder.
        /// </summary>
        public void AddScrollArea(NinePatchScrollBarNode scrollBar, double scrollToPercent)
        {
            // The holder is detached first so the scroll area can take it as its content.
            ContentPlaceholder.RemoveChild(ProgressBarHolder);
            // The content holder's Y becomes the top of the touchable rectangle, so touches
            // register where the progress content sat; its X is taken as 0.
            var scrollOffsetY = ContentPlaceholder.BoundingRect.Y;
            // The viewport width equals the holder's full width, and the height passed to the
            // scroll area is 0.
            var scrollWidth = ProgressBarHolder.BoundingRect.Width;
            var scroll = new ScrollAreaNode(Game, new Size(scrollWidth, 0))
            {
                TouchableArea = new Rectangle(0, scrollOffsetY, ProgressBarHolder.BoundingRect.Width,  ProgressBarHolder.BoundingRect.Height)
            };
            scroll.AddContent(ProgressBarHolder);
            scroll.HorizontalBar = scrollBar;
            
            // scrollToPercent runs from 0 to 100 of the scroll bar parent's width, not of the
            // content: for example, 25 with a parent width of 800 gives 200.
            double scrollX = scrollToPercent / 100 * scrollBar.Parent.BoundingRect.Width;
            var goToTailPosition = new Vector2D((float)scrollX, 0);
            // The scroll position is set before the area is added to ScrollPlaceholder.
            scroll.ScrollTo(goToTailPosition);

            ScrollPlaceholder.AddChild(scroll);
        }
        
        /// <summary>
        /// Hides the button without detaching its Clicked handler.
        /// </summary>
        public void HideInfoButton ()
        {
            _infoBtn.Visible = false;
        }
        
        #region States

        /// <summary>
        /// Event names shared by the state machines: Empty, Intro and Outro go to many nodes, Show
        /// only to _popupStates, Up only to the three buttons, and Purchased and Unpurchased only
        /// to _primeUpgradeStates.
        /// </summary>
        public static class States
        {
            public const string Show = "show";
            public const string Empty = "empty";
            public const string Outro = "outro";
            public const string Intro = "intro";
            public const string Up = "up";
            
            public const string Unpurchased = "unpurchased";
            public const string Purchased = "purchased";
        }

        /// <summary>
        /// Each method below sends one event and returns void, so the caller cannot wait on the
        /// resulting transition.
        /// </summary>
        public void PopupStates_Show() { _popupStates.StateMachine.SendEvent(States.Show); }

        public void PopupStates_Empty() { _popupStates.StateMachine.SendEvent(States.Empty); }

        public void PopupStates_Outro() { _popupStates.StateMachine.SendEvent(States.Outro); }

        public void BackgroundStates_Empty() { _backgroundStates.StateMachine.SendEvent(States.Empty); }

        public void BackgroundStates_Intro() { _backgroundStates.StateMachine.SendEvent(States.Intro); }

        public void BackgroundStates_Outro() { _backgroundStates.StateMachine.SendEvent(States.Outro); }

        public void BasicTitleStates_Empty() { _basicTitleStates.StateMachine.SendEvent(States.Empty); }

        public void BasicTitleStates_Intro() { _basicTitleStates.StateMachine.SendEvent(States.Intro); }

        public void BasicTitleStates_Outro() { _basicTitleStates.StateMachine.SendEvent(States.Outro); }

        public void TitleStates_Empty() { _titleStates.StateMachine.SendEvent(States.Empty); }

        public void TitleStates_Intro() { _titleStates.StateMachine.SendEvent(States.Intro); }

        public void TitleStates_Outro() { _titleStates.StateMachine.SendEvent(States.Outro); }

        public void PlayBtnStates_Empty() { _playBtnStates.StateMachine.SendEvent(States.Empty); }

        public void PlayBtnStates_Intro() { _playBtnStates.StateMachine.SendEvent(States.Intro); }

        public void PlayBtnStates_Outro() { _playBtnStates.StateMachine.SendEvent(States.Outro); }

        /// <summary>
        /// Goes to the button's own state machine, not to _playBtnStates, which holds the button.
        /// </summary>
        public void PlayBtn_Up() { _playBtn.StateMachine.SendEvent(States.Up); }

        public void CloseBtnStates_Empty() { _closeBtnStates.StateMachine.SendEvent(States.Empty); }

        public void CloseBtnStates_Intro() { _closeBtnStates.StateMachine.SendEvent(States.Intro); }

        public void CloseBtnStates_Outro() { _closeBtnStates.StateMachine.SendEvent(States.Outro); }

        public void CloseBtn_Up() { _closeBtn.StateMachine.SendEvent(States.Up); }

        public void ProgressContentStates_Empty()
        {
            _progressContentStates.StateMachine.SendEvent(States.Empty);
        }

        public void ProgressContentStates_Intro()
        {
            _progressContentStates.StateMachine.SendEvent(States.Intro);
        }

        public void ProgressContentStates_Outro()
        {
            _progressContentStates.StateMachine.SendEvent(States.Outro);
        }

        public void PrimeTitleStates_Empty() { _primeTitleStates.StateMachine.SendEvent(States.Empty); }

        public void PrimeTitleStates_Intro() { _primeTitleStates.StateMachine.SendEvent(States.Intro); }

        public void PrimeTitleStates_Outro() { _primeTitleStates.StateMachine.SendEvent(States.Outro); }
        
        /// <summary>
        /// These events go to the upgrade node nested inside the prime title, not to
        /// _primeTitleStates itself.
        /// </summary>
        public void PrimeUpgradeStates_Unpurchased() { _primeUpgradeStates.StateMachine.SendEvent(States.Unpurchased); }

        public void PrimeUpgradeStates_Purchased() { _primeUpgradeStates.StateMachine.SendEvent(States.Purchased); }
        
        public void InnerShadowStates_Empty() { _innerShadowStates.StateMachine.SendEvent(States.Empty); }

        public void InnerShadowStates_Intro() { _innerShadowStates.StateMachine.SendEvent(States.Intro); }

        public void InnerShadowStates_Outro() { _innerShadowStates.StateMachine.SendEvent(States.Outro); }

        public void PrimeLogoStates_Empty() { _primeLogoStates.StateMachine.SendEvent(States.Empty); }

        public void PrimeLogoStates_Intro() { _primeLogoStates.StateMachine.SendEvent(States.Intro); }

        public void PrimeLogoStates_Outro() { _primeLogoStates.StateMachine.SendEvent(States.Outro); }

        public void InfoBtnStates_Empty() { _infoBtnStates.StateMachine.SendEvent(States.Empty); }

        public void InfoBtnStates_Intro() { _infoBtnStates.StateMachine.SendEvent(States.Intro); }

        public void InfoBtnStates_Outro() { _infoBtnStates.StateMachine.SendEvent(States.Outro); }

        public void InfoBtn_Up() { _infoBtn.StateMachine.SendEvent(States.Up); }

        #endregion

        /// <summary>
        /// The lookups run in dependency order: each search is made inside a node found earlier, so
        /// _backgroundStates must precede the point texts and _contentHolder must precede
        /// _progressBarHolder. base.InitializeComponents is called only after every field is set.
        /// </summary>
        protected override void InitializeComponents ()
        {
            _popupStates = _sceneObject.FindById<ControlNode> ("popupStates");
            _backgroundStates = _popupStates.FindById<ControlNode> ("backgroundStates");
            _basicTitleStates = _popupStates.FindById<ControlNode> ("basicTitleStates");
            _titleStates = _popupStates.FindById<ControlNode> ("titleStates");
            _playBtnStates = _popupStates.FindById<ControlNode> ("playBtnStates");
            _closeBtnStates = _popupStates.FindById<ControlNode> ("closeBtnStates");
            _progressContentStates = _popupStates.FindById<ControlNode> ("progressContentStates");
            _primeTitleStates = _popupStates.FindById<ControlNode> ("primeTitleStates");
            // Found under _popupStates and exposed as PaymentButtonHolder.
            _paymentButtonHolder = _popupStates.FindById<ContainerNode> ("paymentButtonHolder");
            _innerShadowStates = _popupStates.FindById<ControlNode> ("innerShadowStates");
            _primeLogoStates = _popupStates.FindById<ControlNode> ("primeLogoStates");
            _infoBtnStates = _popupStates.FindById<ControlNode> ("infoBtnStates");
            _targetPointsTxt = _backgroundStates.FindById<BitmapTextNode> ("targetPointsTxt");
            _currentPointsTxt = _backgroundStates.FindById<BitmapTextNode> ("currentPointsTxt");
            _playBtn = _playBtnStates.FindById<ButtonNode> ("playBtn");
            // This id is capitalised unlike its neighbours; the string has to match the scene
            // node's id exactly.
            _closeBtn = _closeBtnStates.FindById<ButtonNode> ("CloseBtn");
            _contentHolder = _progressContentStates.FindById<RasterizerNode> ("contentHolder");
            _scrollPlaceholder = _progressContentStates.FindById<ContainerNode> ("scrollPlaceholder");
            _primeUpgradeStates = _primeTitleStates.FindById<ControlNode> ("primeUpgradeStates");
            _infoBtn = _infoBtnStates.FindById<ButtonNode> ("infoBtn");
            _infoTooltip_placeholder = _infoBtnStates.FindById<ContainerNode> ("infoTooltip_placeholder");
            _progressBarHolder = _contentHolder.FindById<ContainerNode> ("progressBarHolder");
            base.InitializeComponents (); 
        }
    }
}
