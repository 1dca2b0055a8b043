/*
 * Runs a milestone-progress popup: on open it shows the screen for the player's progress before
 * the latest gain, then either gives a first-time presentation with a tooltip or plays the gain
 * animation and moves to the next screen once a threshold is crossed. InitContent must supply the
 * tooltip controller before InitializeData builds the ordered milestone screens and picks the
 * current one, and the Opened event then starts the async flow. All awaits share one
 * CancellationTokenSource, which the Closed event cancels and the next open replaces. The
 * generated Scene region maps every animated node to named state-machine events and finds those
 * nodes in the scene tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Chase;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.API.Model.LotteryTickets;
using Slots.Common.DeviceInfo;
using Slots.Common.Scene.Resources;
using Slots.Common.Timer;
using Slots.Common.Utils;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase
{
    /// <summary>
    /// Links the popup to its scene file. Every id looked up in InitializeComponents and every
    /// event name in States must exist in that scene.
    /// </summary>
    [SceneResource("StPatrickChase/StPatrickChasePopup/sceneMain.object")]
    public class StPatrickChasePopup : PopupV3Layout<bool>, IChallengeChasePopup
    {
        #region Constants

        /// <summary>
        /// On the first run, the flow waits this long after the current screen appears before it
        /// opens the tooltip.
        /// </summary>
        private const int FirstRunPresentationTime = 4_000; // ms
        /// <summary>
        /// After progress crosses the current screen's upper bound, the gain animation waits this
        /// long before it hides that screen.
        /// </summary>
        private const int ChangeMilestoneDelay = 2_500; // ms

        #endregion

        #region Members

        /// <summary>
        /// Stores a per-challenge flag that records that the first-time presentation has run, so it
        /// plays only once for each challenge id.
        /// </summary>
        private readonly IKeyValueStorage _keyValueStorage;

        /// <summary>
        /// Set by InitContent and used by InitializeData, the info button and the first-run flow.
        /// InitContent therefore has to run first.
        /// </summary>
        private ChallengeChaseTooltipController<StPatrickChaseTooltipUiControl> _tooltipController;
        private ChallengeInfo _challengeInfo;
        private IList<MilestoneScreen> _screenplayMilestones;
        /// <summary>
        /// The amount just earned. Subtracting it from the current chase progress gives the value
        /// before the gain, which picks the starting screen and the first counter text.
        /// </summary>
        private int _progressGain;
        /// <summary>
        /// The screen the open flow shows, animates and may hide. It is chosen once per
        /// InitializeData call.
        /// </summary>
        private MilestoneScreen _currentScreen;
        /// <summary>
        /// When true, the popup starts on the final pre-goal screen and hides it at the end of the
        /// flow, unless the gain animation has already done so.
        /// </summary>
        private bool _showCompleteAnimation;

        protected ControlNode _rootStm;
        protected ControlNode _mainSound;
        protected ControlNode _bg;
        protected ContainerNode _topPanelHolder;
        protected ContainerNode _tooltipsPlaceholder;
        protected ControlNode _flyingAnimationStates;
        protected ButtonNode _closeBtn;
        protected ButtonNode _info;
        protected ContainerNode _backShow1;
        protected ContainerNode _backHide1;
        protected ContainerNode _backShow2;
        protected ContainerNode _backHide2;
        protected ContainerNode _backShow3;
        protected ContainerNode _backHide3;
        protected ContainerNode _backShow4;
        protected ContainerNode _backHide4;
        protected ContainerNode _backShow5;
        protected ContainerNode _backHide5;
        protected ContainerNode _backShow6;
        protected ControlNode _patrickStates;
        protected ControlNode _pot;
        protected ControlNode _bubbleSpeech;
        protected ControlNode _curtainTop;
        protected ControlNode _curtains;
        protected ParticleNode _particlesState;
        protected ContainerNode _potContentAnim;
        protected ControlNode _curtainsSwitch;
        protected ControlNode _light;
        protected ControlNode _dark;
        protected ControlNode _cleversParts;
        protected BitmapTextNode _totalValueText;
        protected BitmapTextNode _cleverValueTxt;
        protected ContainerNode _curtainLeft;
        protected ContainerNode _curtainRight;
        protected ContainerNode _curtainsLeft;
        protected ContainerNode _curtainsRight;
        protected ControlNode _curtainLeftcurtainsSpine;
        protected ControlNode _curtainRightcurtainsSpine;
        protected ControlNode _curtainsLeftcurtainsSpine;
        protected ControlNode _curtainsRightcurtainsSpine;

        #endregion

        /// <summary>
        /// Raised once per gain animation, after the flying animation finishes and before the
        /// threshold check, so listeners can refresh progress shown outside the popup.
        /// </summary>
        public event Action UpdateProgress;

        #region Properties

        public ContainerNode TopPanelHolder => _topPanelHolder;

        /// <summary>
        /// A separate key for each challenge id, so a new challenge shows the first-time
        /// presentation again.
        /// </summary>
        private string ChaseInfoKey => $"StPatrickChase_{_challengeInfo?.ChallengeId}";

        #endregion

        #region Constructors

        /// <summary>
        /// Shared by every await in the open flow. It is cancelled on close and replaced on the
        /// next open if already cancelled, because a cancelled source cannot be reset.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Subscribes to its own open and close events. Opening starts the presentation flow and
        /// closing cancels it.
        /// </summary>
        public StPatrickChasePopup(ContainerNode root, IKeyValueStorage keyValueStorage) : base(root)
        {
            _keyValueStorage = keyValueStorage;

            OnOpened += HandlePopupOpen;
            OnClosed += OnPopupClosed;
        }


        #endregion

        #region Methods

        /// <summary>
        /// Wiring the close button here means a click goes through the base popup's Close, which
        /// raises OnClosed and cancels any running animation.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            _closeBtn.Clicked += Close;
        }

        /// <summary>
        /// Must run before InitializeData, which calls Initialize on this controller and captures
        /// it for the info button.
        /// </summary>
        public void InitContent(ChallengeChaseTooltipController<StPatrickChaseTooltipUiControl> tooltipController)
        {
            _tooltipController = tooltipController;
        }

        /// <summary>
        /// Only challengeInfo and progressGain are read here. Milestone screens are built before
        /// the tooltip controller is initialised, and the info button opens the tooltip with the
        /// scores of the challenge passed in this call.
        /// </summary>
        public void InitializeData(ChallengeInfo challengeInfo, CountdownWrapper countdown, ChestInfo chestInfo, Package ticketsInfo, int progressGain, bool showCompleteAnimation)
        {
            _challengeInfo = challengeInfo;
            _progressGain = progressGain;
            InitMilestonesScreens(showCompleteAnimation);

            _info.Clicked += () =>
            {
                _tooltipController.Show(challengeInfo.ScoresData);
            };
            
            _tooltipController.Initialize(_rootStm, _tooltipsPlaceholder, false);
        }

        /// <summary>
        /// Builds seven screens in ascending order: zero to the first milestone, one screen between
        /// each pair of the five milestones, the last milestone to the chase goal, and an
        /// open-ended screen past the goal. Each screen gets the background, speech-bubble and
        /// clover-part actions for its stage.
        /// </summary>
        private void InitMilestonesScreens(bool showCompleteAnimation)
        {
            _showCompleteAnimation = showCompleteAnimation;

            // Only missions that grant coins or a bundle count as milestones, sorted by Value
            // ascending. The indexing below assumes at least five remain.
            var milestones = _challengeInfo.Mission?
                .FindAll(m => m.Coins > 0 || m.BundleId > 0)
                .OrderBy(m => m.Value)
                .ToList();

            // With no mission list, neither the screen list nor the current screen is set.
            if (milestones == null)
                return;

            // Each scene action is passed as a delegate, so a screen triggers its animations only
            // when shown or hidden. The first screen has no clover parts, and the past-goal screen
            // takes only a background and the pot win state.
            _screenplayMilestones = new[]
            {
                new MilestoneScreen(0, milestones[0].Value, Bg_BackShow1, Bg_BackHide1, BubbleSpeech_Message1, null, null),
                new MilestoneScreen(milestones[0].Value, milestones[1].Value, Bg_BackShow2, Bg_BackHide2, BubbleSpeech_Message7, CleversParts_Part1Anim, CleversParts_Part1Static),
                new MilestoneScreen(milestones[1].Value, milestones[2].Value, Bg_BackShow3, Bg_BackHide3, BubbleSpeech_Message7, CleversParts_Part2Anim, CleversParts_Part2Static),
                new MilestoneScreen(milestones[2].Value, milestones[3].Value, Bg_BackShow4, Bg_BackHide4, BubbleSpeech_Message7, CleversParts_Part3Anim, CleversParts_Part3Static),
                new MilestoneScreen(milestones[3].Value, milestones[4].Value, Bg_BackShow5, Bg_BackHide5, BubbleSpeech_Message7, CleversParts_Part4Anim, CleversParts_Part4Static),
                new MilestoneScreen(milestones[4].Value, _challengeInfo.GetChaseGoal(), Bg_BackShow6, Bg_BackWin6, BubbleSpeech_Message7, CleversParts_Part5Anim, CleversParts_Part5Static),
                new MilestoneScreen(_challengeInfo.GetChaseGoal(), double.MaxValue, Bg_BackShow6, Pot_StaticWin),
            };

            // The complete-animation screen matches the sixth entry but has no speech-bubble
            // action, so ShowBubbleSpeechAnimation on it has no bubble message to send.
            if (showCompleteAnimation)
            {
                _currentScreen = new MilestoneScreen(milestones[4].Value, _challengeInfo.GetChaseGoal(), Bg_BackShow6, Bg_BackWin6, null, CleversParts_Part5Anim, CleversParts_Part5Static);
            }
            else
            {
                // Pre-gain progress picks the screen, so the gain animation can start from where
                // the player was. For example, with milestones 10, 20, 30, 40, 50, current
                // progress 25 and a gain of 5, the value 20 is compared with each screen's
                // ProgressFrom and ProgressTo.
                var progress = _challengeInfo.GetChaseProgress() - _progressGain;
                // FirstOrDefault takes the first screen in list order whose half-open range
                // contains the pre-gain value. When none matches, a fresh first-stage screen is
                // used.
                _currentScreen = _screenplayMilestones.FirstOrDefault(s => progress >= s.ProgressFrom && progress < s.ProgressTo) ?? 
                                 new MilestoneScreen(0, milestones[0].Value, Bg_BackShow1, Bg_BackHide1, BubbleSpeech_Message1, null, null);
            }
        }

        private void HandlePopupOpen()
        {
            // A source cancelled by an earlier close is replaced, so the open flow runs again.
            if (_cts.IsCancellationRequested)
                _cts = new CancellationTokenSource();
            HandleFirstTimeUserFlow();
        }

        /// <summary>
        /// Runs as async void from the open event, so it catches cancellation itself. Any other
        /// exception is not caught here.
        /// </summary>
        private async void HandleFirstTimeUserFlow()
        {
            // Both counters are set before the screen shows. The clover counter starts at the
            // pre-gain value and moves to the full value through the cloverAmountChange scene
            // event.
            _cleverValueTxt.TextRenderer.Text = (_challengeInfo.GetChaseProgress() - _progressGain).ToShortenedString(4);
            _totalValueText.TextRenderer.Text = _challengeInfo.GetChaseGoal().ToShortenedString(4);
            
            try
            {
                // Cancelling on close ends this await and every later one with
                // OperationCanceledException, which the catch below swallows.
                await _currentScreen.Show(Game.FramePulse, _cts.Token);

                // First-time path: no stored flag for this challenge. The close button stays
                // hidden until the tooltip is dismissed, and the gain animation is skipped on this
                // path.
                if (_challengeInfo != null && _keyValueStorage.Contains(ChaseInfoKey) == false)
                {
                    _closeBtn.Hidden = true;
                    
                    // If the popup closes during this wait, the flag below is never written, so
                    // the presentation runs again on the next open.
                    await GameTimer.Wait(FirstRunPresentationTime, Game.FramePulse, _cts.Token);
                    // Subscribed before Show so that dismissing the tooltip restores the close
                    // button and starts the speech bubble.
                    _tooltipController.OnTooltipHide += OnTooltipHide;
                    _tooltipController.Show(_challengeInfo.ScoresData);
                    
                    _keyValueStorage.Put(ChaseInfoKey, true);
                }
                else
                {
                    // The gain animation plays only when something was earned. It may hide the
                    // current screen itself once the threshold is crossed.
                    if (_progressGain > 0)
                        await PlayGettingCloversAnimationAsync();
                    
                    _currentScreen.ShowBubbleSpeechAnimation();
                    
                    // Hides the complete-animation screen at the end, except when the gain
                    // animation has already hidden it. That happens when there was a gain and
                    // progress reached ProgressTo.
                    if (_showCompleteAnimation && !(_progressGain > 0 && _challengeInfo.GetChaseProgress() >= _currentScreen.ProgressTo))
                        _currentScreen.Hide();
                }
            }
            catch (OperationCanceledException)
            { }
        }
        
        /// <summary>
        /// Unsubscribes first so this handler runs once per first-time presentation, even if the
        /// tooltip is later shown from the info button.
        /// </summary>
        private void OnTooltipHide()
        {
            _tooltipController.OnTooltipHide -= OnTooltipHide;
            _closeBtn.Hidden = false;
            
            _currentScreen.ShowBubbleSpeechAnimation();
        }

        /// <summary>
        /// Plays the pot and flying-clover animations in order. While they run, the scene's
        /// cloverAmountChange event updates the counter, and the screen is hidden after a delay if
        /// the new progress reaches its upper bound. Cancellation is caught here, so after a close
        /// the caller goes on to its next steps.
        /// </summary>
        private async Task PlayGettingCloversAnimationAsync()
        {
            try
            {
                // The filter routes the named scene event from the pot content to
                // OnCloverAmountChange. A filter is added on each call.
                _potContentAnim.EventFilters.Add(new EventFilterByEventName("cloverAmountChange", OnCloverAmountChange));
                
                // Each state event is awaited, so the flying animation starts only after the pot
                // animation step completes.
                await _pot.PostStateMachineEventAsync(States.Anim, _cts.Token);
                await _flyingAnimationStates.PostStateMachineEventAsync(States.ShowAnimation, _cts.Token);
                
                UpdateProgress?.Invoke();

                // Uses full progress after the gain. For example, a current screen with ProgressTo
                // 30 and progress 32 makes the flow wait ChangeMilestoneDelay and then hide the
                // screen.
                if (_challengeInfo.GetChaseProgress() >= _currentScreen.ProgressTo)
                {
                    await GameTimer.Wait(ChangeMilestoneDelay, FramePulse, _cts.Token);
                    _currentScreen.Hide();
                }
            }
            catch (OperationCanceledException)
            { }
        }

        /// <summary>
        /// Called from the scene event during the gain animation. It shows the full post-gain
        /// progress and plays the clover level animation once the current screen's bound is
        /// reached.
        /// </summary>
        private void OnCloverAmountChange()
        {
            _cleverValueTxt.TextRenderer.Text = _challengeInfo.GetChaseProgress().ToShortenedString(4);
            if (_challengeInfo.GetChaseProgress() >= _currentScreen.ProgressTo)
                _currentScreen.ShowCloverLevelAnim();
        }

        /// <summary>
        /// Cancelling here stops every pending await in both async flows. HandlePopupOpen creates a
        /// new source on the next open.
        /// </summary>
        private void OnPopupClosed(bool result) => _cts.Cancel();

        /// <summary>
        /// The tooltip controller is disposed only on explicit disposal, before the base popup
        /// releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tooltipController.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Scene

        /// <summary>
        /// Event names sent to the scene's state machines. Each value must match a transition name
        /// in the scene file, and a rename on either side breaks that animation.
        /// </summary>
        public static class States
        {
            public const string BackShow1 = "backShow1";
            public const string BackHide1 = "backHide1";
            public const string BackShow2 = "backShow2";
            public const string BackHide2 = "backHide2";
            public const string BackShow3 = "backShow3";
            public const string BackHide3 = "backHide3";
            public const string BackShow4 = "backShow4";
            public const string BackHide4 = "backHide4";
            public const string BackShow5 = "backShow5";
            public const string BackHide5 = "backHide5";
            public const string BackShow6 = "backShow6";
            public const string BackWin6 = "backWin6";
            public const string Loop = "loop";
            public const string Win = "win";
            public const string WinLoop = "winLoop";
            public const string Static = "static";
            public const string Anim = "anim";
            public const string AnimWin = "animWin";
            public const string StaticWin = "staticWin";
            public const string Hide = "hide";
            public const string Part1Anim = "part1_anim";
            public const string Part1Static = "part1_static";
            public const string Part2Anim = "part2_anim";
            public const string Part2Static = "part2_static";
            public const string Part3Anim = "part3_anim";
            public const string Part3Static = "part3_static";
            public const string Part4Anim = "part4_anim";
            public const string Part4Static = "part4_static";
            public const string Part5Anim = "part5_anim";
            public const string Part5Static = "part5_static";
            public const string Message1 = "message1";
            public const string Message2 = "message2";
            public const string Message3 = "message3";
            public const string Message4 = "message4";
            public const string Message5 = "message5";
            public const string Message6 = "message6";
            public const string Message7 = "message7";
            public const string Default = "default";
            public const string Close = "close";
            public const string Open = "open";
            public const string RedBg = "redBg";
            public const string BlueBg = "blueBg";
            public const string CurtainsLight = "curtains_light";
            public const string CurtainsDark = "curtains_dark";
            public const string CutrainTurbulenceTopToBottom = "cutrain_turbulence_top_to_bottom";
            public const string CutrainTurbulenceTopToBottomRepeat = "cutrain_turbulence_top_to_bottom_repeat";
            public const string HideAnimation = "hideAnimation";
            public const string ShowAnimation = "showAnimation";
            public const string Up = "up";
            public const string SoundStop = "sound_stop";
            public const string SoundPlay1 = "sound_play1";
            public const string SoundPlay2 = "sound_play2";
            public const string SoundPlay3 = "sound_play3";
            public const string SoundPlay4 = "sound_play4";
            public const string SoundPlay5 = "sound_play5";
            public const string SoundPlay6 = "sound_play6";
            public const string SoundPlay6Win = "sound_play6Win";
        }

        /// <summary>
        /// Each of these methods sends one event to one node's state machine. The background,
        /// speech-bubble, clover-part and pot ones are passed as delegates to MilestoneScreen.
        /// </summary>
        public void Bg_BackShow1() => _bg.StateMachine.SendEvent(States.BackShow1);
        public void Bg_BackHide1() => _bg.StateMachine.SendEvent(States.BackHide1);
        public void Bg_BackShow2() => _bg.StateMachine.SendEvent(States.BackShow2);
        public void Bg_BackHide2() => _bg.StateMachine.SendEvent(States.BackHide2);
        public void Bg_BackShow3() => _bg.StateMachine.SendEvent(States.BackShow3);
        public void Bg_BackHide3() => _bg.StateMachine.SendEvent(States.BackHide3);
        public void Bg_BackShow4() => _bg.StateMachine.SendEvent(States.BackShow4);
        public void Bg_BackHide4() => _bg.StateMachine.SendEvent(States.BackHide4);
        public void Bg_BackShow5() => _bg.StateMachine.SendEvent(States.BackShow5);
        public void Bg_BackHide5() => _bg.StateMachine.SendEvent(States.BackHide5);
        public void Bg_BackShow6() => _bg.StateMachine.SendEvent(States.BackShow6);
        public void Bg_BackWin6() => _bg.StateMachine.SendEvent(States.BackWin6);
        public void PatrickStates_Loop() => _patrickStates.StateMachine.SendEvent(States.Loop);
        public void PatrickStates_Win() => _patrickStates.StateMachine.SendEvent(States.Win);
        public void PatrickStates_WinLoop() => _patrickStates.StateMachine.SendEvent(States.WinLoop);
        public void Pot_Static() => _pot.StateMachine.SendEvent(States.Static);
        public void Pot_Anim() => _pot.StateMachine.SendEvent(States.Anim);
        public void Pot_AnimWin() => _pot.StateMachine.SendEvent(States.AnimWin);
        public void Pot_StaticWin() => _pot.StateMachine.SendEvent(States.StaticWin);
        public void CleversParts_Hide() => _cleversParts.StateMachine.SendEvent(States.Hide);
        public void CleversParts_Part1Anim() => _cleversParts.StateMachine.SendEvent(States.Part1Anim);
        public void CleversParts_Part1Static() => _cleversParts.StateMachine.SendEvent(States.Part1Static);
        public void CleversParts_Part2Anim() => _cleversParts.StateMachine.SendEvent(States.Part2Anim);
        public void CleversParts_Part2Static() => _cleversParts.StateMachine.SendEvent(States.Part2Static);
        public void CleversParts_Part3Anim() => _cleversParts.StateMachine.SendEvent(States.Part3Anim);
        public void CleversParts_Part3Static() => _cleversParts.StateMachine.SendEvent(States.Part3Static);
        public void CleversParts_Part4Anim() => _cleversParts.StateMachine.SendEvent(States.Part4Anim);
        public void CleversParts_Part4Static() => _cleversParts.StateMachine.SendEvent(States.Part4Static);
        public void CleversParts_Part5Anim() => _cleversParts.StateMachine.SendEvent(States.Part5Anim);
        public void CleversParts_Part5Static() => _cleversParts.StateMachine.SendEvent(States.Part5Static);
        public void BubbleSpeech_Hide() => _bubbleSpeech.StateMachine.SendEvent(States.Hide);
        public void BubbleSpeech_Message1() => _bubbleSpeech.StateMachine.SendEvent(States.Message1);
        public void BubbleSpeech_Message2() => _bubbleSpeech.StateMachine.SendEvent(States.Message2);
        public void BubbleSpeech_Message3() => _bubbleSpeech.StateMachine.SendEvent(States.Message3);
        public void BubbleSpeech_Message4() => _bubbleSpeech.StateMachine.SendEvent(States.Message4);
        public void BubbleSpeech_Message5() => _bubbleSpeech.StateMachine.SendEvent(States.Message5);
        public void BubbleSpeech_Message6() => _bubbleSpeech.StateMachine.SendEvent(States.Message6);
        public void BubbleSpeech_Message7() => _bubbleSpeech.StateMachine.SendEvent(States.Message7);
        public void CurtainTop_Default() => _curtainTop.StateMachine.SendEvent(States.Default);
        public void CurtainTop_Close() => _curtainTop.StateMachine.SendEvent(States.Close);
        public void CurtainTop_Open() => _curtainTop.StateMachine.SendEvent(States.Open);
        public void CurtainsSwitch_RedBg() => _curtainsSwitch.StateMachine.SendEvent(States.RedBg);
        public void CurtainsSwitch_BlueBg() => _curtainsSwitch.StateMachine.SendEvent(States.BlueBg);
        public void Curtains_CurtainsLight() => _curtains.StateMachine.SendEvent(States.CurtainsLight);
        public void Curtains_CurtainsDark() => _curtains.StateMachine.SendEvent(States.CurtainsDark);
        public void Light_Default() => _light.StateMachine.SendEvent(States.Default);
        public void Light_CutrainTurbulenceTopToBottom() => _light.StateMachine.SendEvent(States.CutrainTurbulenceTopToBottom);
        public void CurtainLeftcurtainsSpine_Default() => _curtainLeftcurtainsSpine.StateMachine.SendEvent(States.Default);
        public void CurtainLeftcurtainsSpine_CutrainTurbulenceTopToBottom() => _curtainLeftcurtainsSpine.StateMachine.SendEvent(States.CutrainTurbulenceTopToBottom);
        public void CurtainLeftcurtainsSpine_CutrainTurbulenceTopToBottomRepeat() => _curtainLeftcurtainsSpine.StateMachine.SendEvent(States.CutrainTurbulenceTopToBottomRepeat);
        public void CurtainRightcurtainsSpine_Default() => _curtainRightcurtainsSpine.StateMachine.SendEvent(States.Default);
        public void CurtainRightcurtainsSpine_CutrainTurbulenceTopToBottom() => _curtainRightcurtainsSpine.StateMachine.SendEvent(States.CutrainTurbulenceTopToBottom);
        public void CurtainRightcurtainsSpine_CutrainTurbulenceTopToBottomRepeat() => _curtainRightcurtainsSpine.StateMachine.SendEvent(States.CutrainTurbulenceTopToBottomRepeat);
        public void Dark_Default() => _dark.StateMachine.SendEvent(States.Default);
        public void Dark_CutrainTurbulenceTopToBottom() => _dark.StateMachine.SendEvent(States.CutrainTurbulenceTopToBottom);
        public void CurtainsLeftcurtainsSpine_Default() => _curtainsLeftcurtainsSpine.StateMachine.SendEvent(States.Default);
        public void CurtainsLeftcurtainsSpine_CutrainTurbulenceTopToBottom() => _curtainsLeftcurtainsSpine.StateMachine.SendEvent(States.CutrainTurbulenceTopToBottom);
        public void CurtainsLeftcurtainsSpine_CutrainTurbulenceTopToBottomRepeat() => _curtainsLeftcurtainsSpine.StateMachine.SendEvent(States.CutrainTurbulenceTopToBottomRepeat);
        public void CurtainsRightcurtainsSpine_Default() => _curtainsRightcurtainsSpine.StateMachine.SendEvent(States.Default);
        public void CurtainsRightcurtainsSpine_CutrainTurbulenceTopToBottom() => _curtainsRightcurtainsSpine.StateMachine.SendEvent(States.CutrainTurbulenceTopToBottom);
        public void CurtainsRightcurtainsSpine_CutrainTurbulenceTopToBottomRepeat() => _curtainsRightcurtainsSpine.StateMachine.SendEvent(States.CutrainTurbulenceTopToBottomRepeat);
        public void FlyingAnimationStates_HideAnimation() => _flyingAnimationStates.StateMachine.SendEvent(States.HideAnimation);
        public void FlyingAnimationStates_ShowAnimation() => _flyingAnimationStates.StateMachine.SendEvent(States.ShowAnimation);
        public void CloseBtn_Up() => _closeBtn.StateMachine.SendEvent(States.Up);
        public void Info_Up() => _info.StateMachine.SendEvent(States.Up);
        public void MainSound_SoundStop() => _mainSound.StateMachine.SendEvent(States.SoundStop);
        public void MainSound_SoundPlay1() => _mainSound.StateMachine.SendEvent(States.SoundPlay1);
        public void MainSound_SoundPlay2() => _mainSound.StateMachine.SendEvent(States.SoundPlay2);
        public void MainSound_SoundPlay3() => _mainSound.StateMachine.SendEvent(States.SoundPlay3);
        public void MainSound_SoundPlay4() => _mainSound.StateMachine.SendEvent(States.SoundPlay4);
        public void MainSound_SoundPlay5() => _mainSound.StateMachine.SendEvent(States.SoundPlay5);
        public void MainSound_SoundPlay6() => _mainSound.StateMachine.SendEvent(States.SoundPlay6);
        public void MainSound_SoundPlay6Win() => _mainSound.StateMachine.SendEvent(States.SoundPlay6Win);

        /// <summary>
        /// Finds nodes top-down. Each lookup after the root ones searches inside a parent found
        /// earlier, so parents must be resolved before their children. The base call comes last,
        /// after every field is set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _rootStm = _sceneObject.FindById<ControlNode>("RootStm");
            _mainSound = _sceneObject.FindById<ControlNode>("mainSound");
            _bg = _rootStm.FindById<ControlNode>("bg");
            _topPanelHolder = _rootStm.FindById<ContainerNode>("topPanelHolder");
            _tooltipsPlaceholder = _rootStm.FindById<ContainerNode>("tooltipsPlaceholder");
            _flyingAnimationStates = _rootStm.FindById<ControlNode>("flyingAnimationStates");
            _closeBtn = _rootStm.FindById<ButtonNode>("CloseBtn");
            _info = _rootStm.FindById<ButtonNode>("info");
            _backShow1 = _bg.FindById<ContainerNode>("backShow1");
            _backHide1 = _bg.FindById<ContainerNode>("backHide1");
            _backShow2 = _bg.FindById<ContainerNode>("backShow2");
            _backHide2 = _bg.FindById<ContainerNode>("backHide2");
            _backShow3 = _bg.FindById<ContainerNode>("backShow3");
            _backHide3 = _bg.FindById<ContainerNode>("backHide3");
            _backShow4 = _bg.FindById<ContainerNode>("backShow4");
            _backHide4 = _bg.FindById<ContainerNode>("backHide4");
            _backShow5 = _bg.FindById<ContainerNode>("backShow5");
            _backHide5 = _bg.FindById<ContainerNode>("backHide5");
            _backShow6 = _bg.FindById<ContainerNode>("backShow6");
            _patrickStates = _bg.FindById<ControlNode>("patrickStates");
            _pot = _bg.FindById<ControlNode>("pot");
            _bubbleSpeech = _bg.FindById<ControlNode>("bubbleSpeech");
            _curtainTop = _bg.FindById<ControlNode>("curtainTop");
            _curtains = _bg.FindById<ControlNode>("curtains");
            _particlesState = _flyingAnimationStates.FindById<ParticleNode>("particlesState");
            _potContentAnim = _pot.FindById<ContainerNode>("potContentAnim");
            _curtainsSwitch = _curtainTop.FindById<ControlNode>("curtainsSwitch");
            _light = _curtains.FindById<ControlNode>("light");
            _dark = _curtains.FindById<ControlNode>("dark");
            _cleversParts = _potContentAnim.FindById<ControlNode>("cleversParts");
            _totalValueText = _potContentAnim.FindById<BitmapTextNode>("totalValueText");
            _cleverValueTxt = _potContentAnim.FindById<BitmapTextNode>("cleverValueTxt");
            _curtainLeft = _light.FindById<ContainerNode>("curtainLeft");
            _curtainRight = _light.FindById<ContainerNode>("curtainRight");
            _curtainsLeft = _dark.FindById<ContainerNode>("curtainsLeft");
            _curtainsRight = _dark.FindById<ContainerNode>("curtainsRight");
            // All four spine nodes share the id curtainsSpine and are told apart only by the
            // curtain container they are searched in.
            _curtainLeftcurtainsSpine = _curtainLeft.FindById<ControlNode>("curtainsSpine");
            _curtainRightcurtainsSpine = _curtainRight.FindById<ControlNode>("curtainsSpine");
            _curtainsLeftcurtainsSpine = _curtainsLeft.FindById<ControlNode>("curtainsSpine");
            _curtainsRightcurtainsSpine = _curtainsRight.FindById<ControlNode>("curtainsSpine");
            base.InitializeComponents();
        }

        #endregion
    }
}
