/*
 * Drives a multi-page walkthrough popup by sending named events to the state machines of nodes
 * inside a scene object. InitializeComponents looks up every node field by id. It starts at the
 * stepsStatesMainPage node and works down through its children, then hands off to the base class,
 * and every other member relies on those fields being set. Page changes go through the steps node,
 * either as awaitable posts that take a CancellationToken or as immediate SendEvent calls. The
 * per-element methods switch individual faders, holders, buttons, arrows and texts between their
 * states. Two timer setters write a TimeSpan into bitmap text nodes, and six holder nodes are
 * exposed so callers can fill them with content.
 */
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Evtero.Renderers;
using ZALVETIA.Common.UI.UserInterface.Popups;


// This is generated file! Do not modify.

namespace ZALVETIA.Common.UI.UserInterface.Challenges2.Walkthrough
{
    /// <summary>
    /// Associates the class with a scene resource path and an AsyncStates setting; neither value is
    /// read inside this class.
    /// </summary>
    [SceneResource("DailyQuests/WalkThrough/walkthroughMainPage.object", AsyncStates.QueuedFromBackground)]
    public class Challenges2WalkthroughMainPageScreen : PopupV3Layout<Unit>
    {
        /// <summary>
        /// Event names accepted by the state machines driven below, gathered as constants. The
        /// methods in this class pass string literals rather than these constants, so renaming a
        /// value here changes neither what they send nor what the scene expects; the two copies
        /// have to be kept equal by hand.
        /// </summary>
        public static class States
        {
            public const string Init = "init";
            /// <summary>
            /// Page events begin at page3: the steps node receives init and page3 through page9,
            /// and no lower page number appears in this class.
            /// </summary>
            public const string Page3 = "page3";
            public const string Page4 = "page4";
            public const string Page5 = "page5";
            public const string Page6 = "page6";
            public const string Page7 = "page7";
            public const string Page8 = "page8";
            public const string Page9 = "page9";
            /// <summary>
            /// empty, intro and outro form the common three-event set used by the fader, holder,
            /// arrow, text and button-wrapper nodes below.
            /// </summary>
            public const string Empty = "empty";
            public const string Intro = "intro";
            public const string Outro = "outro";
            /// <summary>
            /// up is sent only to ButtonNode fields, and dis only to _btnOkbtnOk.
            /// </summary>
            public const string Up = "up";
            public const string ShowTxt = "showTxt";
            public const string HideTxt = "hideTxt";
            /// <summary>
            /// The four events ending in Pop go only to amazingContentStates, while bigPop and
            /// smallPop are sent to its child nodes.
            /// </summary>
            public const string EmptyPop = "emptyPop";
            public const string IntroPop = "introPop";
            public const string StaticPop = "staticPop";
            public const string OutroPop = "outroPop";
            public const string BigPop = "bigPop";
            public const string SmallPop = "smallPop";
            /// <summary>
            /// introLamps and staticLamps go to both lamps content nodes, introArrow and
            /// staticArrow to _amazing_arrowStates, and hide and show to _extraMissionArrowStates.
            /// </summary>
            public const string IntroLamps = "introLamps";
            public const string StaticLamps = "staticLamps";
            public const string Hide = "hide";
            public const string Show = "show";
            public const string IntroArrow = "introArrow";
            public const string StaticArrow = "staticArrow";
            public const string Dis = "dis";
        }

        /// <summary>
        /// Every node field starts null and is assigned only in InitializeComponents, so any method
        /// here that runs before that dereferences null and throws NullReferenceException. The
        /// fields are protected, so subclasses can reach them directly.
        /// </summary>
        protected ControlNode _stepsStatesMainPage;
        protected ControlNode _fader2States;
        protected ControlNode _dQ1HolderStates;
        protected ControlNode _nextBtnStates;
        protected ControlNode _text2States;
        protected ControlNode _fader3States;
        protected ControlNode _dQLockedHolderStates;
        protected ControlNode _nextBtnLockedStates;
        protected ControlNode _text3States;
        protected ControlNode _faderTimerStates;
        protected ControlNode _dQTimerStates;
        protected ControlNode _nextBtnTimerStates;
        protected ControlNode _arrowTimerStates;
        protected ControlNode _textTimerStates;
        protected ControlNode _faderBingeBar1States;
        protected ControlNode _dQBingeBar1HolderStates;
        protected ControlNode _nextBtnBingeBar1States;
        protected ControlNode _arrowBingeBar1States;
        protected ControlNode _textBingeBar1States;
        protected ControlNode _faderBingeBar2States;
        protected ControlNode _dQBingeBar2HolderStates;
        protected ControlNode _nextBtnBingeBar2States;
        protected ControlNode _arrowBingeBar2States;
        protected ControlNode _textBingeBar2States;
        protected ControlNode _faderDQgoStates;
        protected ControlNode _dQgoHolderStates;
        protected ControlNode _arrowDQgoStates;
        protected ControlNode _textDQgoStates;
        protected ControlNode _amazingContentStates;
        /// <summary>
        /// The Prob arrow and text pair sit directly under the steps node beside the plain DQgo
        /// arrow and text pair, and take the same three events.
        /// </summary>
        protected ControlNode _arrowDQgoStatesProb;
        protected ControlNode _textDQgoStatesProb;
        /// <summary>
        /// _btnOk is the wrapper node for the OK button; the ButtonNode itself is _btnOkbtnOk,
        /// found under this wrapper by the same id.
        /// </summary>
        protected ControlNode _btnOk;
        /// <summary>
        /// The RenderStatesNode holders are the nodes the public getters expose, and the ButtonNode
        /// fields are the ones that receive up.
        /// </summary>
        protected RenderStatesNode _dQ1Holder;
        protected ButtonNode _nextBtn;
        protected RenderStatesNode _dQLockedHolder;
        protected ButtonNode _nextBtnLocked;
        protected ControlNode _leftStates;
        /// <summary>
        /// These three digit texts live under _dQTimerStates and are written only by
        /// SetTimerOnFourthPage.
        /// </summary>
        protected BitmapTextNode _dqTimerSec;
        protected BitmapTextNode _dqTimerMin;
        protected BitmapTextNode _dqTimerHour;
        protected RenderStatesNode _dQBingeBar1Holder;
        protected ButtonNode _nextBtnBingebar1;
        protected RenderStatesNode _dQBingeBar2Holder;
        protected ButtonNode _nextBtnBingebar2;
        protected RenderStatesNode _dQgoHolder;
        protected ControlNode _raysStates;
        protected ControlNode _amazingBgStates;
        protected ControlNode _lampsStates;
        protected ControlNode _vCheckSequenceStates;
        protected ControlNode _vCheckCompleteStates;
        protected ControlNode _newTxt1States;
        protected ControlNode _newTxt2States;
        protected ControlNode _newTxt3States;
        protected ControlNode _missionTimerMcStates;
        protected RenderStatesNode _vipQuestHolder;
        protected ControlNode _extraMissionArrowStates;
        /// <summary>
        /// These three buttons share ids with other nodes. nextBtnTimer is looked up under both the
        /// timer wrapper and the first binge-bar wrapper, and btnOk inside the btnOk wrapper. Each
        /// is therefore resolved through its own parent rather than from the scene root.
        /// </summary>
        protected ButtonNode _btnOkbtnOk;
        protected ButtonNode _nextBtnTimerStatesnextBtnTimer;
        protected ButtonNode _nextBtnBingeBar1StatesnextBtnTimer;
        protected ControlNode _lampsContentStates;
        protected ControlNode _lampsContentStatesSmall;
        /// <summary>
        /// Written only by SetTimerOnNinthPage.
        /// </summary>
        protected BitmapTextNode _newMissionTimer;
        protected ControlNode _amazing_arrowStates;

        /// <summary>
        /// Only hands the root container to the base class; the node fields are filled later by
        /// InitializeComponents, not here.
        /// </summary>
        public Challenges2WalkthroughMainPageScreen(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// Read-only access to the holder nodes so callers can place content into them; each getter
        /// returns the field as it stands, which is null before InitializeComponents.
        /// </summary>
        public RenderStatesNode DQ1Holder { get { return _dQ1Holder; } }
        public RenderStatesNode DQLockedHolder { get { return _dQLockedHolder; } }
        public RenderStatesNode DQBingeBar1Holder { get { return _dQBingeBar1Holder; } }
        public RenderStatesNode DQBingeBar2Holder { get { return _dQBingeBar2Holder; } }
        public RenderStatesNode DQgoHolder { get { return _dQgoHolder; } }
        /// <summary>
        /// The field is a RenderStatesNode, but this getter returns it typed as ContainerNode,
        /// unlike the other five holder getters.
        /// </summary>
        public ContainerNode VipQuestHolder { get { return _vipQuestHolder; } }

        /// <summary>
        /// Awaitable counterpart of StepsStatesMainPage_Page3. It posts the same page3 event
        /// through PostStateMachineEventAsync and returns that Task without awaiting it, so
        /// completion, cancellation and any fault are whatever that call reports.
        /// </summary>
        public Task ShowThirdWalkthroughPage(CancellationToken token)
        {
            // The token is only passed on to PostStateMachineEventAsync; this method does not
            // check it itself.
            return _stepsStatesMainPage.PostStateMachineEventAsync("page3", token);
        }

        /// <summary>
        /// The remaining Show...WalkthroughPage methods follow the same pattern for page4 through
        /// page9, and the ordinal in each method name matches the page number in its event.
        /// </summary>
        public Task ShowFourthWalkthroughPage(CancellationToken token)
        {
            return _stepsStatesMainPage.PostStateMachineEventAsync("page4", token);
        }

        public Task ShowFifthWalkthroughPage(CancellationToken token)
        {
            return _stepsStatesMainPage.PostStateMachineEventAsync("page5", token);
        }

        public Task ShowSixthWalkthroughPage(CancellationToken token)
        {
            return _stepsStatesMainPage.PostStateMachineEventAsync("page6", token);
        }

        public Task ShowSeventhWalkthroughPage(CancellationToken token)
        {
            return _stepsStatesMainPage.PostStateMachineEventAsync("page7", token);
        }

        public Task ShowEighthWalkthroughPage(CancellationToken token)
        {
            return _stepsStatesMainPage.PostStateMachineEventAsync("page8", token);
        }

        public Task ShowNinthWalkthroughPage(CancellationToken token)
        {
            return _stepsStatesMainPage.PostStateMachineEventAsync("page9", token);
        }

        /// <summary>
        /// Splits the TimeSpan into its hour, minute and second components and writes each one,
        /// through ToTwoDigitString, into a separate text node. Hours is the 0–23 component, so
        /// whole days are dropped: 1.02:03:04 gives hour 2, minute 3 and second 4.
        /// </summary>
        public void SetTimerOnFourthPage(System.TimeSpan timeSpan)
        {
            _dqTimerHour.TextLineRenderer.Text = timeSpan.Hours.ToTwoDigitString();
            _dqTimerMin.TextLineRenderer.Text = timeSpan.Minutes.ToTwoDigitString();
            _dqTimerSec.TextLineRenderer.Text = timeSpan.Seconds.ToTwoDigitString();
        }

        /// <summary>
        /// Builds a single string. With at least one whole hour it shows hours and minutes,
        /// otherwise minutes and seconds, each padded to two digits by D2. Days are not included,
        /// so 1.00:05:00 has Hours 0 and falls into the minutes-and-seconds branch.
        /// </summary>
        public void SetTimerOnNinthPage(System.TimeSpan timeSpan)
        {
            // Worked cases: 02:05:30 gives "02h 05m" and 00:07:03 gives "07m 03s". A negative span
            // fails the Hours > 0 test, and D2 keeps the minus sign, so -00:00:07 gives "00m
            // -07s".
            _newMissionTimer.TextLineRenderer.Text = timeSpan.Hours > 0 ? $"{timeSpan.Hours:D2}h {timeSpan.Minutes:D2}m" : $"{timeSpan.Minutes:D2}m {timeSpan.Seconds:D2}s";
        }

        #region State machine extensions

        /// <summary>
        /// Synchronous event senders. Each one calls SendEvent on a single node's state machine
        /// with a literal name, taking no token and returning no Task, so unlike the Show methods
        /// there is nothing to await. Each method name is the node name followed by the event name.
        /// </summary>
        public void StepsStatesMainPage_Init()
        {
            // init is reachable only through this method; no awaitable method posts it.
            _stepsStatesMainPage.StateMachine.SendEvent("init");
        }

        public void StepsStatesMainPage_Page3()
        {
            _stepsStatesMainPage.StateMachine.SendEvent("page3");
        }

        public void StepsStatesMainPage_Page4()
        {
            _stepsStatesMainPage.StateMachine.SendEvent("page4");
        }

        public void StepsStatesMainPage_Page5()
        {
            _stepsStatesMainPage.StateMachine.SendEvent("page5");
        }

        public void StepsStatesMainPage_Page6()
        {
            _stepsStatesMainPage.StateMachine.SendEvent("page6");
        }

        public void StepsStatesMainPage_Page7()
        {
            _stepsStatesMainPage.StateMachine.SendEvent("page7");
        }

        public void StepsStatesMainPage_Page8()
        {
            _stepsStatesMainPage.StateMachine.SendEvent("page8");
        }

        public void StepsStatesMainPage_Page9()
        {
            _stepsStatesMainPage.StateMachine.SendEvent("page9");
        }

        /// <summary>
        /// The fader, holder, button-wrapper, arrow and text nodes each get the same
        /// empty/intro/outro trio. Nothing in this class ties these calls to the page events, so
        /// callers choose which trio to send on each page and in what order.
        /// </summary>
        public void Fader2States_Empty()
        {
            _fader2States.StateMachine.SendEvent("empty");
        }

        public void Fader2States_Intro()
        {
            _fader2States.StateMachine.SendEvent("intro");
        }

        public void Fader2States_Outro()
        {
            _fader2States.StateMachine.SendEvent("outro");
        }

        public void DQ1HolderStates_Empty()
        {
            _dQ1HolderStates.StateMachine.SendEvent("empty");
        }

        public void DQ1HolderStates_Intro()
        {
            _dQ1HolderStates.StateMachine.SendEvent("intro");
        }

        public void DQ1HolderStates_Outro()
        {
            _dQ1HolderStates.StateMachine.SendEvent("outro");
        }

        public void NextBtnStates_Empty()
        {
            _nextBtnStates.StateMachine.SendEvent("empty");
        }

        public void NextBtnStates_Intro()
        {
            _nextBtnStates.StateMachine.SendEvent("intro");
        }

        public void NextBtnStates_Outro()
        {
            _nextBtnStates.StateMachine.SendEvent("outro");
        }

        /// <summary>
        /// Sends up to the ButtonNode inside the wrapper; this is separate from the
        /// empty/intro/outro events sent to the wrapper itself.
        /// </summary>
        public void NextBtn_Up()
        {
            _nextBtn.StateMachine.SendEvent("up");
        }

        public void Text2States_Empty()
        {
            _text2States.StateMachine.SendEvent("empty");
        }

        public void Text2States_Intro()
        {
            _text2States.StateMachine.SendEvent("intro");
        }

        public void Text2States_Outro()
        {
            _text2States.StateMachine.SendEvent("outro");
        }

        public void Fader3States_Empty()
        {
            _fader3States.StateMachine.SendEvent("empty");
        }

        public void Fader3States_Intro()
        {
            _fader3States.StateMachine.SendEvent("intro");
        }

        public void Fader3States_Outro()
        {
            _fader3States.StateMachine.SendEvent("outro");
        }

        public void DQLockedHolderStates_Empty()
        {
            _dQLockedHolderStates.StateMachine.SendEvent("empty");
        }

        public void DQLockedHolderStates_Intro()
        {
            _dQLockedHolderStates.StateMachine.SendEvent("intro");
        }

        public void DQLockedHolderStates_Outro()
        {
            _dQLockedHolderStates.StateMachine.SendEvent("outro");
        }

        public void NextBtnLockedStates_Empty()
        {
            _nextBtnLockedStates.StateMachine.SendEvent("empty");
        }

        public void NextBtnLockedStates_Intro()
        {
            _nextBtnLockedStates.StateMachine.SendEvent("intro");
        }

        public void NextBtnLockedStates_Outro()
        {
            _nextBtnLockedStates.StateMachine.SendEvent("outro");
        }

        public void NextBtnLocked_Up()
        {
            _nextBtnLocked.StateMachine.SendEvent("up");
        }

        public void Text3States_Empty()
        {
            _text3States.StateMachine.SendEvent("empty");
        }

        public void Text3States_Intro()
        {
            _text3States.StateMachine.SendEvent("intro");
        }

        public void Text3States_Outro()
        {
            _text3States.StateMachine.SendEvent("outro");
        }

        public void FaderTimerStates_Empty()
        {
            _faderTimerStates.StateMachine.SendEvent("empty");
        }

        public void FaderTimerStates_Intro()
        {
            _faderTimerStates.StateMachine.SendEvent("intro");
        }

        public void FaderTimerStates_Outro()
        {
            _faderTimerStates.StateMachine.SendEvent("outro");
        }

        public void DQTimerStates_Empty()
        {
            _dQTimerStates.StateMachine.SendEvent("empty");
        }

        public void DQTimerStates_Intro()
        {
            _dQTimerStates.StateMachine.SendEvent("intro");
        }

        public void DQTimerStates_Outro()
        {
            _dQTimerStates.StateMachine.SendEvent("outro");
        }

        /// <summary>
        /// _leftStates sits inside the timer wrapper and takes only the showTxt and hideTxt events,
        /// not the empty/intro/outro trio.
        /// </summary>
        public void LeftStates_ShowTxt()
        {
            _leftStates.StateMachine.SendEvent("showTxt");
        }

        public void LeftStates_HideTxt()
        {
            _leftStates.StateMachine.SendEvent("hideTxt");
        }

        public void NextBtnTimerStates_Empty()
        {
            _nextBtnTimerStates.StateMachine.SendEvent("empty");
        }

        public void NextBtnTimerStates_Intro()
        {
            _nextBtnTimerStates.StateMachine.SendEvent("intro");
        }

        public void NextBtnTimerStates_Outro()
        {
            _nextBtnTimerStates.StateMachine.SendEvent("outro");
        }

        /// <summary>
        /// Targets the nextBtnTimer button found under nextBtnTimerStates;
        /// NextBtnBingeBar1StatesnextBtnTimer_Up targets a different node that has the same id.
        /// </summary>
        public void NextBtnTimerStatesnextBtnTimer_Up()
        {
            _nextBtnTimerStatesnextBtnTimer.StateMachine.SendEvent("up");
        }

        public void ArrowTimerStates_Empty()
        {
            _arrowTimerStates.StateMachine.SendEvent("empty");
        }

        public void ArrowTimerStates_Intro()
        {
            _arrowTimerStates.StateMachine.SendEvent("intro");
        }

        public void ArrowTimerStates_Outro()
        {
            _arrowTimerStates.StateMachine.SendEvent("outro");
        }

        public void TextTimerStates_Empty()
        {
            _textTimerStates.StateMachine.SendEvent("empty");
        }

        public void TextTimerStates_Intro()
        {
            _textTimerStates.StateMachine.SendEvent("intro");
        }

        public void TextTimerStates_Outro()
        {
            _textTimerStates.StateMachine.SendEvent("outro");
        }

        public void FaderBingeBar1States_Empty()
        {
            _faderBingeBar1States.StateMachine.SendEvent("empty");
        }

        public void FaderBingeBar1States_Intro()
        {
            _faderBingeBar1States.StateMachine.SendEvent("intro");
        }

        public void FaderBingeBar1States_Outro()
        {
            _faderBingeBar1States.StateMachine.SendEvent("outro");
        }

        public void DQBingeBar1HolderStates_Empty()
        {
            _dQBingeBar1HolderStates.StateMachine.SendEvent("empty");
        }

        public void DQBingeBar1HolderStates_Intro()
        {
            _dQBingeBar1HolderStates.StateMachine.SendEvent("intro");
        }

        public void DQBingeBar1HolderStates_Outro()
        {
            _dQBingeBar1HolderStates.StateMachine.SendEvent("outro");
        }

        public void NextBtnBingeBar1States_Empty()
        {
            _nextBtnBingeBar1States.StateMachine.SendEvent("empty");
        }

        public void NextBtnBingeBar1States_Intro()
        {
            _nextBtnBingeBar1States.StateMachine.SendEvent("intro");
        }

        public void NextBtnBingeBar1States_Outro()
        {
            _nextBtnBingeBar1States.StateMachine.SendEvent("outro");
        }

        /// <summary>
        /// The first binge-bar wrapper holds two buttons, nextBtnBingebar1 and a nextBtnTimer, and
        /// each has its own up sender.
        /// </summary>
        public void NextBtnBingebar1_Up()
        {
            _nextBtnBingebar1.StateMachine.SendEvent("up");
        }

        public void NextBtnBingeBar1StatesnextBtnTimer_Up()
        {
            _nextBtnBingeBar1StatesnextBtnTimer.StateMachine.SendEvent("up");
        }

        public void ArrowBingeBar1States_Empty()
        {
            _arrowBingeBar1States.StateMachine.SendEvent("empty");
        }

        public void ArrowBingeBar1States_Intro()
        {
            _arrowBingeBar1States.StateMachine.SendEvent("intro");
        }

        public void ArrowBingeBar1States_Outro()
        {
            _arrowBingeBar1States.StateMachine.SendEvent("outro");
        }

        public void TextBingeBar1States_Empty()
        {
            _textBingeBar1States.StateMachine.SendEvent("empty");
        }

        public void TextBingeBar1States_Intro()
        {
            _textBingeBar1States.StateMachine.SendEvent("intro");
        }

        public void TextBingeBar1States_Outro()
        {
            _textBingeBar1States.StateMachine.SendEvent("outro");
        }

        public void FaderBingeBar2States_Empty()
        {
            _faderBingeBar2States.StateMachine.SendEvent("empty");
        }

        public void FaderBingeBar2States_Intro()
        {
            _faderBingeBar2States.StateMachine.SendEvent("intro");
        }

        public void FaderBingeBar2States_Outro()
        {
            _faderBingeBar2States.StateMachine.SendEvent("outro");
        }

        public void DQBingeBar2HolderStates_Empty()
        {
            _dQBingeBar2HolderStates.StateMachine.SendEvent("empty");
        }

        public void DQBingeBar2HolderStates_Intro()
        {
            _dQBingeBar2HolderStates.StateMachine.SendEvent("intro");
        }

        public void DQBingeBar2HolderStates_Outro()
        {
            _dQBingeBar2HolderStates.StateMachine.SendEvent("outro");
        }

        public void NextBtnBingeBar2States_Empty()
        {
            _nextBtnBingeBar2States.StateMachine.SendEvent("empty");
        }

        public void NextBtnBingeBar2States_Intro()
        {
            _nextBtnBingeBar2States.StateMachine.SendEvent("intro");
        }

        public void NextBtnBingeBar2States_Outro()
        {
            _nextBtnBingeBar2States.StateMachine.SendEvent("outro");
        }

        public void NextBtnBingebar2_Up()
        {
            _nextBtnBingebar2.StateMachine.SendEvent("up");
        }

        public void ArrowBingeBar2States_Empty()
        {
            _arrowBingeBar2States.StateMachine.SendEvent("empty");
        }

        public void ArrowBingeBar2States_Intro()
        {
            _arrowBingeBar2States.StateMachine.SendEvent("intro");
        }

        public void ArrowBingeBar2States_Outro()
        {
            _arrowBingeBar2States.StateMachine.SendEvent("outro");
        }

        public void TextBingeBar2States_Empty()
        {
            _textBingeBar2States.StateMachine.SendEvent("empty");
        }

        public void TextBingeBar2States_Intro()
        {
            _textBingeBar2States.StateMachine.SendEvent("intro");
        }

        public void TextBingeBar2States_Outro()
        {
            _textBingeBar2States.StateMachine.SendEvent("outro");
        }

        public void FaderDQgoStates_Empty()
        {
            _faderDQgoStates.StateMachine.SendEvent("empty");
        }

        public void FaderDQgoStates_Intro()
        {
            _faderDQgoStates.StateMachine.SendEvent("intro");
        }

        public void FaderDQgoStates_Outro()
        {
            _faderDQgoStates.StateMachine.SendEvent("outro");
        }

        public void DQgoHolderStates_Empty()
        {
            _dQgoHolderStates.StateMachine.SendEvent("empty");
        }

        public void DQgoHolderStates_Intro()
        {
            _dQgoHolderStates.StateMachine.SendEvent("intro");
        }

        public void DQgoHolderStates_Outro()
        {
            _dQgoHolderStates.StateMachine.SendEvent("outro");
        }

        public void ArrowDQgoStates_Empty()
        {
            _arrowDQgoStates.StateMachine.SendEvent("empty");
        }

        public void ArrowDQgoStates_Intro()
        {
            _arrowDQgoStates.StateMachine.SendEvent("intro");
        }

        public void ArrowDQgoStates_Outro()
        {
            _arrowDQgoStates.StateMachine.SendEvent("outro");
        }

        public void TextDQgoStates_Empty()
        {
            _textDQgoStates.StateMachine.SendEvent("empty");
        }

        public void TextDQgoStates_Intro()
        {
            _textDQgoStates.StateMachine.SendEvent("intro");
        }

        public void TextDQgoStates_Outro()
        {
            _textDQgoStates.StateMachine.SendEvent("outro");
        }

        /// <summary>
        /// amazingContentStates takes four Pop events, a set separate from the bigPop/smallPop pair
        /// that its child nodes accept.
        /// </summary>
        public void AmazingContentStates_EmptyPop()
        {
            _amazingContentStates.StateMachine.SendEvent("emptyPop");
        }

        public void AmazingContentStates_IntroPop()
        {
            _amazingContentStates.StateMachine.SendEvent("introPop");
        }

        public void AmazingContentStates_StaticPop()
        {
            _amazingContentStates.StateMachine.SendEvent("staticPop");
        }

        public void AmazingContentStates_OutroPop()
        {
            _amazingContentStates.StateMachine.SendEvent("outroPop");
        }

        /// <summary>
        /// The bigPop/smallPop pairs from here down to MissionTimerMcStates all target children of
        /// amazingContentStates. Sending an event to one child does not send it to the others from
        /// this class, so each child needs its own call.
        /// </summary>
        public void RaysStates_BigPop()
        {
            _raysStates.StateMachine.SendEvent("bigPop");
        }

        public void RaysStates_SmallPop()
        {
            _raysStates.StateMachine.SendEvent("smallPop");
        }

        public void AmazingBgStates_BigPop()
        {
            _amazingBgStates.StateMachine.SendEvent("bigPop");
        }

        public void AmazingBgStates_SmallPop()
        {
            _amazingBgStates.StateMachine.SendEvent("smallPop");
        }

        public void LampsStates_BigPop()
        {
            _lampsStates.StateMachine.SendEvent("bigPop");
        }

        public void LampsStates_SmallPop()
        {
            _lampsStates.StateMachine.SendEvent("smallPop");
        }

        /// <summary>
        /// The normal and small lamps content nodes are separate children of _lampsStates, and each
        /// needs its own introLamps or staticLamps call.
        /// </summary>
        public void LampsContentStates_IntroLamps()
        {
            _lampsContentStates.StateMachine.SendEvent("introLamps");
        }

        public void LampsContentStates_StaticLamps()
        {
            _lampsContentStates.StateMachine.SendEvent("staticLamps");
        }

        public void LampsContentStatesSmall_IntroLamps()
        {
            _lampsContentStatesSmall.StateMachine.SendEvent("introLamps");
        }

        public void LampsContentStatesSmall_StaticLamps()
        {
            _lampsContentStatesSmall.StateMachine.SendEvent("staticLamps");
        }

        public void VCheckSequenceStates_BigPop()
        {
            _vCheckSequenceStates.StateMachine.SendEvent("bigPop");
        }

        public void VCheckSequenceStates_SmallPop()
        {
            _vCheckSequenceStates.StateMachine.SendEvent("smallPop");
        }

        public void VCheckCompleteStates_BigPop()
        {
            _vCheckCompleteStates.StateMachine.SendEvent("bigPop");
        }

        public void VCheckCompleteStates_SmallPop()
        {
            _vCheckCompleteStates.StateMachine.SendEvent("smallPop");
        }

        public void NewTxt1States_BigPop()
        {
            _newTxt1States.StateMachine.SendEvent("bigPop");
        }

        public void NewTxt1States_SmallPop()
        {
            _newTxt1States.StateMachine.SendEvent("smallPop");
        }

        public void NewTxt2States_BigPop()
        {
            _newTxt2States.StateMachine.SendEvent("bigPop");
        }

        public void NewTxt2States_SmallPop()
        {
            _newTxt2States.StateMachine.SendEvent("smallPop");
        }

        public void NewTxt3States_BigPop()
        {
            _newTxt3States.StateMachine.SendEvent("bigPop");
        }

        public void NewTxt3States_SmallPop()
        {
            _newTxt3States.StateMachine.SendEvent("smallPop");
        }

        public void MissionTimerMcStates_BigPop()
        {
            _missionTimerMcStates.StateMachine.SendEvent("bigPop");
        }

        public void MissionTimerMcStates_SmallPop()
        {
            _missionTimerMcStates.StateMachine.SendEvent("smallPop");
        }

        /// <summary>
        /// hide and show switch the extra-mission arrow wrapper; the arrow node inside it,
        /// _amazing_arrowStates, takes its own introArrow and staticArrow events below.
        /// </summary>
        public void ExtraMissionArrowStates_Hide()
        {
            _extraMissionArrowStates.StateMachine.SendEvent("hide");
        }

        public void ExtraMissionArrowStates_Show()
        {
            _extraMissionArrowStates.StateMachine.SendEvent("show");
        }

        public void AmazingArrowStates_IntroArrow()
        {
            _amazing_arrowStates.StateMachine.SendEvent("introArrow");
        }

        public void AmazingArrowStates_StaticArrow()
        {
            _amazing_arrowStates.StateMachine.SendEvent("staticArrow");
        }

        /// <summary>
        /// Same trio as ArrowDQgoStates, but sent to the separate Prob node.
        /// </summary>
        public void ArrowDQgoStatesProb_Empty()
        {
            _arrowDQgoStatesProb.StateMachine.SendEvent("empty");
        }

        public void ArrowDQgoStatesProb_Intro()
        {
            _arrowDQgoStatesProb.StateMachine.SendEvent("intro");
        }

        public void ArrowDQgoStatesProb_Outro()
        {
            _arrowDQgoStatesProb.StateMachine.SendEvent("outro");
        }

        public void TextDQgoStatesProb_Empty()
        {
            _textDQgoStatesProb.StateMachine.SendEvent("empty");
        }

        public void TextDQgoStatesProb_Intro()
        {
            _textDQgoStatesProb.StateMachine.SendEvent("intro");
        }

        public void TextDQgoStatesProb_Outro()
        {
            _textDQgoStatesProb.StateMachine.SendEvent("outro");
        }

        /// <summary>
        /// These three go to the OK wrapper node; the two methods after them go to the ButtonNode
        /// inside it.
        /// </summary>
        public void BtnOk_Empty()
        {
            _btnOk.StateMachine.SendEvent("empty");
        }

        public void BtnOk_Intro()
        {
            _btnOk.StateMachine.SendEvent("intro");
        }

        public void BtnOk_Outro()
        {
            _btnOk.StateMachine.SendEvent("outro");
        }

        public void BtnOkbtnOk_Up()
        {
            _btnOkbtnOk.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// dis is sent only here, to the OK ButtonNode.
        /// </summary>
        public void BtnOkbtnOk_Dis()
        {
            _btnOkbtnOk.StateMachine.SendEvent("dis");
        }

        #endregion

        /// <summary>
        /// Resolves every node field by id, always a parent before its children, and calls the base
        /// implementation last. Every lookup after the first is made on a field assigned earlier in
        /// this method, so moving a line above the line that assigns its parent dereferences null.
        /// Only _stepsStatesMainPage is looked up from _sceneObject; every other node is searched
        /// for under a field.
        /// </summary>
        protected override void InitializeComponents()
        {
            // Root of every other lookup; this id has to resolve in _sceneObject before anything
            // else in this method can.
            _stepsStatesMainPage = _sceneObject.FindById<ControlNode>("stepsStatesMainPage");
            // Direct children of the steps node, down through _btnOk; several of them serve as
            // parents for the lookups that follow.
            _fader2States = _stepsStatesMainPage.FindById<ControlNode>("fader2States");
            _dQ1HolderStates = _stepsStatesMainPage.FindById<ControlNode>("DQ1HolderStates");
            _nextBtnStates = _stepsStatesMainPage.FindById<ControlNode>("nextBtnStates");
            _text2States = _stepsStatesMainPage.FindById<ControlNode>("text2States");
            _fader3States = _stepsStatesMainPage.FindById<ControlNode>("fader3States");
            _dQLockedHolderStates = _stepsStatesMainPage.FindById<ControlNode>("DQLockedHolderStates");
            _nextBtnLockedStates = _stepsStatesMainPage.FindById<ControlNode>("nextBtnLockedStates");
            _text3States = _stepsStatesMainPage.FindById<ControlNode>("text3States");
            _faderTimerStates = _stepsStatesMainPage.FindById<ControlNode>("faderTimerStates");
            _dQTimerStates = _stepsStatesMainPage.FindById<ControlNode>("DQTimerStates");
            _nextBtnTimerStates = _stepsStatesMainPage.FindById<ControlNode>("nextBtnTimerStates");
            _arrowTimerStates = _stepsStatesMainPage.FindById<ControlNode>("arrowTimerStates");
            _textTimerStates = _stepsStatesMainPage.FindById<ControlNode>("textTimerStates");
            _faderBingeBar1States = _stepsStatesMainPage.FindById<ControlNode>("faderBingeBar1States");
            _dQBingeBar1HolderStates = _stepsStatesMainPage.FindById<ControlNode>("DQBingeBar1HolderStates");
            _nextBtnBingeBar1States = _stepsStatesMainPage.FindById<ControlNode>("nextBtnBingeBar1States");
            _arrowBingeBar1States = _stepsStatesMainPage.FindById<ControlNode>("arrowBingeBar1States");
            _textBingeBar1States = _stepsStatesMainPage.FindById<ControlNode>("textBingeBar1States");
            _faderBingeBar2States = _stepsStatesMainPage.FindById<ControlNode>("faderBingeBar2States");
            _dQBingeBar2HolderStates = _stepsStatesMainPage.FindById<ControlNode>("DQBingeBar2HolderStates");
            _nextBtnBingeBar2States = _stepsStatesMainPage.FindById<ControlNode>("nextBtnBingeBar2States");
            _arrowBingeBar2States = _stepsStatesMainPage.FindById<ControlNode>("arrowBingeBar2States");
            _textBingeBar2States = _stepsStatesMainPage.FindById<ControlNode>("textBingeBar2States");
            _faderDQgoStates = _stepsStatesMainPage.FindById<ControlNode>("faderDQgoStates");
            _dQgoHolderStates = _stepsStatesMainPage.FindById<ControlNode>("DQgoHolderStates");
            _arrowDQgoStates = _stepsStatesMainPage.FindById<ControlNode>("arrowDQgoStates");
            _textDQgoStates = _stepsStatesMainPage.FindById<ControlNode>("textDQgoStates");
            _amazingContentStates = _stepsStatesMainPage.FindById<ControlNode>("amazingContentStates");
            _arrowDQgoStatesProb = _stepsStatesMainPage.FindById<ControlNode>("arrowDQgoStatesProb");
            _textDQgoStatesProb = _stepsStatesMainPage.FindById<ControlNode>("textDQgoStatesProb");
            _btnOk = _stepsStatesMainPage.FindById<ControlNode>("btnOk");
            // Second level: the inner holder, button and text nodes of the wrappers above, each
            // fetched as RenderStatesNode, ButtonNode or BitmapTextNode to match how the class
            // uses it.
            _dQ1Holder = _dQ1HolderStates.FindById<RenderStatesNode>("DQ1Holder");
            _nextBtn = _nextBtnStates.FindById<ButtonNode>("nextBtn");
            _dQLockedHolder = _dQLockedHolderStates.FindById<RenderStatesNode>("DQLockedHolder");
            _nextBtnLocked = _nextBtnLockedStates.FindById<ButtonNode>("nextBtnLocked");
            // The timer wrapper is parent to four nodes: the left text control and the three digit
            // texts written by SetTimerOnFourthPage.
            _leftStates = _dQTimerStates.FindById<ControlNode>("leftStates");
            _dqTimerSec = _dQTimerStates.FindById<BitmapTextNode>("dqTimerSec");
            _dqTimerMin = _dQTimerStates.FindById<BitmapTextNode>("dqTimerMin");
            _dqTimerHour = _dQTimerStates.FindById<BitmapTextNode>("dqTimerHour");
            _dQBingeBar1Holder = _dQBingeBar1HolderStates.FindById<RenderStatesNode>("DQBingeBar1Holder");
            _nextBtnBingebar1 = _nextBtnBingeBar1States.FindById<ButtonNode>("nextBtnBingebar1");
            _dQBingeBar2Holder = _dQBingeBar2HolderStates.FindById<RenderStatesNode>("DQBingeBar2Holder");
            _nextBtnBingebar2 = _nextBtnBingeBar2States.FindById<ButtonNode>("nextBtnBingebar2");
            _dQgoHolder = _dQgoHolderStates.FindById<RenderStatesNode>("DQgoHolder");
            // Children of amazingContentStates, including the VIP quest holder returned by
            // VipQuestHolder.
            _raysStates = _amazingContentStates.FindById<ControlNode>("raysStates");
            _amazingBgStates = _amazingContentStates.FindById<ControlNode>("amazingBgStates");
            _lampsStates = _amazingContentStates.FindById<ControlNode>("lampsStates");
            _vCheckSequenceStates = _amazingContentStates.FindById<ControlNode>("vCheckSequenceStates");
            _vCheckCompleteStates = _amazingContentStates.FindById<ControlNode>("vCheckCompleteStates");
            _newTxt1States = _amazingContentStates.FindById<ControlNode>("newTxt1States");
            _newTxt2States = _amazingContentStates.FindById<ControlNode>("newTxt2States");
            _newTxt3States = _amazingContentStates.FindById<ControlNode>("newTxt3States");
            _missionTimerMcStates = _amazingContentStates.FindById<ControlNode>("missionTimerMcStates");
            _vipQuestHolder = _amazingContentStates.FindById<RenderStatesNode>("vipQuestHolder");
            _extraMissionArrowStates = _amazingContentStates.FindById<ControlNode>("extraMissionArrowStates");
            // Uses the same id, btnOk, as its parent, but is resolved under _btnOk, which has to
            // be assigned first.
            _btnOkbtnOk = _btnOk.FindById<ButtonNode>("btnOk");
            // The id nextBtnTimer is resolved twice, under two different wrappers, giving the two
            // fields whose names end in nextBtnTimer.
            _nextBtnTimerStatesnextBtnTimer = _nextBtnTimerStates.FindById<ButtonNode>("nextBtnTimer");
            _nextBtnBingeBar1StatesnextBtnTimer = _nextBtnBingeBar1States.FindById<ButtonNode>("nextBtnTimer");
            // Third level: these depend on _lampsStates, _missionTimerMcStates and
            // _extraMissionArrowStates, all assigned in the block above.
            _lampsContentStates = _lampsStates.FindById<ControlNode>("lampsContentStates");
            _lampsContentStatesSmall = _lampsStates.FindById<ControlNode>("lampsContentStatesSmall");
            _newMissionTimer = _missionTimerMcStates.FindById<BitmapTextNode>("newMissionTimer");
            _amazing_arrowStates = _extraMissionArrowStates.FindById<ControlNode>("amazing_arrowStates");
            // Runs after every field is set, so if the base implementation calls back into this
            // class, the fields are already assigned at that point.
            base.InitializeComponents();
        }
    }
}
