/*
 * Shows a chase challenge popup. It renders a background map stage chosen by progress thresholds,
 * a progress badge that counts up from zero each time the popup opens, three mission lines with
 * their coin rewards, a chest look picked by chest type, and a countdown timer. The constructor
 * subscribes to open and close. InitContent must hand over the tooltip controller before
 * InitializeData runs, and InitializeData reads the maps that InitStateMaps builds from
 * OnInitialize. On the first open for a challenge id, the close button is hidden and the info
 * tooltip appears after a delay that closing cancels. Every visual change is a named event sent to
 * a scene node's state machine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Chase;
using ZALVETIA.Common.Model.Utils;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Components;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Challenges.PinkPantherChase;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.API.Model.LotteryTickets;
using Slots.Common.DeviceInfo;
using Slots.Common.Navigation;
using Slots.Common.Scene.Resources;
using Slots.Common.Timer;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.PinkPantherChase
{
    [DynamicSceneResource("{PinkPantherChase}/PinkPantherChasePopup/sceneMain.object")]
    public class PinkPantherChasePopup: PopupV3Layout<bool>, IChallengeChasePopup
    {
        /// <summary>
        /// Badge count-up duration per unit of progress, capped by MaxProgressAnimationTime. For
        /// example, progress 8 gives 800, while progress 20 gives 2000, which the cap reduces to
        /// 1500.
        /// </summary>
        private const float ProgressAnimationTime = 100f;
        private const float MaxProgressAnimationTime = 1500f;
        /// <summary>
        /// Passed to Task.Delay, so this is 10000 milliseconds (10 seconds) before the first-run
        /// tooltip opens.
        /// </summary>
        private const int FirstRunPresentationTime = 10000;
        public event Action UpdateProgress;
        public ContainerNode TopPanelHolder { get; }
        /// <summary>
        /// One storage key per challenge, so the first-run tooltip shows once for each challenge
        /// id. A null challenge yields a key with no id, but HandleFirstTimeUserFlow returns before
        /// using the key in that case.
        /// </summary>
        private string ChaseInfoKey => $"PinkPantherChase_{_challengeInfo?.ChallengeId}";
        /// <summary>
        /// Zero is printed with plain ToString, and any other value goes through the shortened
        /// form. IsDoubleEquals is used here rather than ==, so the zero test does not depend on
        /// exact floating-point equality.
        /// </summary>
        private static string GetTextValue(double value) {
            return !value.IsDoubleEquals(0.0) ? value.ToShortenedString() : value.ToString();
        }

        /// <summary>
        /// Cancelled when the popup closes, so a pending first-run delay stops and does not open
        /// the tooltip on a closed popup; replaced when the popup opens again.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Holds the per-challenge flag written once the first-run tooltip has been shown.
        /// </summary>
        private readonly IKeyValueStorage _keyValueStorage;
        private CountdownWrapper _countdownWrapper;
        /// <summary>
        /// Three lines in scene order; index 0 takes the mission with the smallest Value among
        /// those that pay coins.
        /// </summary>
        private IList<ChallengeChaseProgressTooltipLine> _progressLines;
        /// <summary>
        /// Maps a chest TypeId to the state action for that chest; ids missing from the map fall
        /// back to Chests_Default.
        /// </summary>
        private Dictionary<int, Action> _chestStates;
        private ChestInfo _chestInfo;
        private ChallengeChaseTooltipController<PinkPantherChaseTooltipUiControl> _tooltipController;
        /// <summary>
        /// Created anew by AnimateAcornsProgress on every open; Dispose releases whichever one is
        /// held at that time.
        /// </summary>
        private Animator _progressAnimator;
        private ChallengeInfo _challengeInfo;
        /// <summary>
        /// Five stages in ascending threshold order, or null when the challenge does not have
        /// exactly three coin-paying missions.
        /// </summary>
        private IList<ScenaryMilestone> _scenaryMilestones;

        /// <summary>
        /// The protected nodes below are filled by InitializeComponents from the scene, by id.
        /// </summary>
        protected ControlNode _rootStm;
        protected ControlNode _bg;
        protected ContainerNode _tooltip_progress;
        protected ContainerNode _badges;
        protected ControlNode _anim_partic;
        protected ControlNode _counter;
        protected SpriteNode _info_panel_bg;
        protected ContainerNode _info_panel;
        protected ButtonNode _closeBtn;
        protected ContainerNode _topStringContainer;
        protected ControlNode _timer;
        protected ButtonNode _info;
        protected ControlNode _chests;
        protected ContainerNode _tooltipsPlaceholder;
        protected ControlNode _map_1;
        protected ControlNode _map_2;
        protected ControlNode _map_3;
        protected ControlNode _map_4;
        protected ControlNode _map_5;
        protected ControlNode _done_1;
        protected ControlNode _done_2;
        protected ControlNode _done_3;
        protected BitmapTextNode _progress_txt_1;
        protected BitmapTextNode _progress_txt_2;
        protected BitmapTextNode _progress_txt_3;
        protected BitmapTextNode _coins_txt;
        protected BitmapTextNode _coins_txt_2;
        protected BitmapTextNode _coins_txt_3;
        protected ControlNode _indicatorMc;
        protected ContainerNode _progress;
        protected ControlNode _libertyDiscriptionTxtStates;
        protected ContainerNode _coinsBalans;
        protected BitmapTextNode _timerTxtHours;
        protected BitmapTextNode _timerTxtMinute;
        protected BitmapTextNode _timerTxtSeconds;
        protected WidgetNode _indicator;
        protected ControlNode _progressIndicator;
        protected ContainerNode _coinsNumber;
        protected ProgressBarNode _progressBadge;
        protected BitmapTextNode _progressIndicatortxt;
        protected BitmapTextNode _progressIndicatorTotaltxt;
        protected BitmapTextNode _coinsNumberCoinsNumber;
        protected SpriteNode _indicatorBg;

        /// <summary>
        /// Subscribing here means the first-run flow and the badge count-up run on every open, and
        /// the pending delay is cancelled on every close.
        /// </summary>
        public PinkPantherChasePopup(ContainerNode root, IKeyValueStorage keyValueStorage) : base(root) {
            _keyValueStorage = keyValueStorage;
            OnOpened += HandlePopupOpen;
            OnClosed += OnPopupClosed;
        }

        /// <summary>
        /// Must be called before InitializeData, which binds the info button to this controller and
        /// initializes it. Dispose also uses it without a null check.
        /// </summary>
        public void InitContent(
            ChallengeChaseTooltipController<PinkPantherChaseTooltipUiControl> tooltipController
        ) {
            _tooltipController = tooltipController;
        }

        /// <summary>
        /// Order matters. InitScenaryMilestones must build the stage list before
        /// UpdateAcornProgress looks a stage up in it. RenderReward and RenderProgressTooltip read
        /// the maps created in InitStateMaps.
        /// </summary>
        public void InitializeData(
            ChallengeInfo challengeInfo,
            CountdownWrapper countdown,
            ChestInfo chestInfo,
            Package ticketsInfo,
            int progressGain,
            bool showCompleteAnimation
        ) {
            _countdownWrapper = countdown;
            _chestInfo = chestInfo;
            _challengeInfo = challengeInfo;
            InitScenaryMilestones();
            UpdateAcornProgress();
            RenderReward();
            RenderProgressTooltip();

            // Without a remaining date the countdown is not started, and the timer texts keep
            // whatever the scene holds.
            if (challengeInfo.DateRemaining.HasValue) {
                _countdownWrapper.Initialize(UpdateTimer, challengeInfo.DateRemaining);
            }

            // Only the completed look is sent here; the in-progress look is left to the scene's
            // initial state.
            if (challengeInfo.IsCompleted) {
                LibertyDiscriptionTxtStates_Complete();
            }

            // The lambda captures the challengeInfo passed to this call, so the info button shows
            // these scores.
            _info.Clicked += () => _tooltipController.Show(challengeInfo.ScoresData);

            _tooltipController.Initialize(_rootStm, _tooltipsPlaceholder);
            
            InitDecorations();
        }

        private void InitScenaryMilestones() {
            // Keeps only missions that pay coins, sorted by Value ascending, so the stage
            // thresholds rise in order. A null Mission list makes mission null, and null != 3 is
            // true, so the method returns.
            var mission = _challengeInfo.Mission?.FindAll(m => m.Coins > 0).OrderBy(m => m.Value).ToList();
            // Exactly three reward missions are required. Otherwise the list stays null,
            // GetScenary returns null, and no map state is sent.
            if (mission?.Count != 3) {
                return;
            }
            // Stage thresholds are 0, the three mission values, then the chase goal. For mission
            // values 10, 25 and 50 with goal 100, the thresholds are 0, 10, 25, 50 and 100. The
            // (int) casts drop any fractional part.
            _scenaryMilestones = new List<ScenaryMilestone>
                                 {
                                     new ScenaryMilestone(
                                         0,
                                         () => {
                                             Bg_Map1();
                                             Map1_Static();
                                         },
                                         () => {
                                             Bg_Map1();
                                             Map1_Static();
                                         }
                                     ),
                                     new ScenaryMilestone(
                                         (int)mission[0].Value,
                                         () => {
                                             Bg_Map2();
                                             Map2_Static();
                                         },
                                         () => {
                                             Bg_Map2();
                                             Map2_Anim();
                                         }
                                     ),
                                     new ScenaryMilestone(
                                         (int)mission[1].Value,
                                         () => {
                                             Bg_Map3();
                                             Map3_Static();
                                         },
                                         () => {
                                             Bg_Map3();
                                             Map3_Anim();
                                         }
                                     ),
                                     new ScenaryMilestone(
                                         (int)mission[2].Value,
                                         () => {
                                             Bg_Map4();
                                             Map4_Static();
                                         },
                                         () => {
                                             Bg_Map4();
                                             Map4_Anim();
                                         }
                                     ),
                                     new ScenaryMilestone(
                                         (int)_challengeInfo.GetChaseGoal(),
                                         () => {
                                             Bg_Map5();
                                             Map5_Static();
                                         },
                                         () => {
                                             Bg_Map5();
                                             Map5_Anim();
                                         }
                                     )
                                 };
        }
        
        /// <summary>
        /// One background stage: a progress threshold plus two actions that set the map look, one
        /// static and one animated.
        /// </summary>
        private class ScenaryMilestone {
            /// <summary>
            /// Static, so this value is shared by every instance and every popup for the life of
            /// the process. It is compared by threshold value only, so two challenges whose stages
            /// share a threshold count as the same stage.
            /// </summary>
            private static int LastShown = -1;
            private readonly Action _animate;
            private readonly Action _show;

            public ScenaryMilestone(int progress, Action show, Action animate) {
                Progress = progress;
                _animate = animate;
                _show = show;
            }

            internal int Progress { get; }

            /// <summary>
            /// Plays the animated version the first time a stage with a new threshold is shown,
            /// then the static version while the same threshold repeats. With thresholds
            /// 0/10/25/50/100 and progress 30, the first display animates stage 25 and records 25.
            /// A later display at the same stage only sets the static look.
            /// </summary>
            internal void Show() {
                if (Progress != LastShown) {
                    LastShown = Progress;
                    _animate();
                } else {
                    _show();
                }
            }
        }

        private void InitDecorations() {
        }

        /// <summary>
        /// The source is replaced before the first-run flow starts, so that flow reads a live
        /// token.
        /// </summary>
        private void HandlePopupOpen() {

            // A source cancelled by an earlier close is replaced, so the first-run delay waits again.
            if (_cts.IsCancellationRequested) {
                _cts = new CancellationTokenSource();
            }
            HandleFirstTimeUserFlow();
            AnimateAcornsProgress();
        }
        
        /// <summary>
        /// The flow runs only when data is present and no flag is stored for this challenge. The
        /// close button stays hidden from the start of the wait until the tooltip is hidden again.
        /// </summary>
        private async void HandleFirstTimeUserFlow() {
            
            if (_challengeInfo == null
                || _keyValueStorage.Contains(ChaseInfoKey)) {
                return;
            }
            
            _closeBtn.Hidden = true;
            // Kept, so the check below reads this open's token even once a reopen has replaced
            // the source.
            var token = _cts.Token;
            try {
                // A close during the wait cancels the token; the exception is swallowed here, and
                // the check below ends the flow.
                await Task.Delay(FirstRunPresentationTime, token);
            } catch (OperationCanceledException) {
                // ignored
            }

            if (token.IsCancellationRequested) {
                return;
            }
            // Subscribed before Show, so hiding this tooltip brings the close button back.
            _tooltipController.OnTooltipHide += OnTooltipHide;
            _tooltipController.Show(_challengeInfo.ScoresData);
            // The flag is stored only after the tooltip was actually shown. A close during the
            // wait therefore leaves no flag, and the flow runs again on the next open.
            _keyValueStorage.Put(ChaseInfoKey, true);
        }

        /// <summary>
        /// Unsubscribes itself, so later hides of the tooltip, for example after the info button,
        /// do not touch the close button again.
        /// </summary>
        private void OnTooltipHide() {
            _tooltipController.OnTooltipHide -= OnTooltipHide;
            _closeBtn.Hidden = false;
        }
        
        /// <summary>
        /// Fills three text fields from the remaining time. With a day or more they show days,
        /// hours and minutes; otherwise they show hours, minutes and seconds. For 2 days 5 h 7 min
        /// the fields read "2d", "05", "07". For 3 h 4 min 9 s they read "03", "04", "09".
        /// </summary>
        private void UpdateTimer(TimeSpan remainingTime) {
            var days = remainingTime.Days;
            // TimeSpan.Days drops any leftover hours, so 1 day 23 h still takes the day branch.
            if (days >= 1) {
                Timer_Day();
                _timerTxtHours.TextRenderer.Text = $"{days}d";
                _timerTxtMinute.TextRenderer.Text = $"{remainingTime:hh}";
                _timerTxtSeconds.TextRenderer.Text = $"{remainingTime:mm}";
            }
            else {
                Timer_Hours();
                _timerTxtHours.TextRenderer.Text = $"{remainingTime:hh}";
                _timerTxtMinute.TextRenderer.Text = $"{remainingTime:mm}";
                _timerTxtSeconds.TextRenderer.Text = $"{remainingTime:ss}";
            }
        }

        /// <summary>
        /// Picks the last stage whose threshold is at or below progress, which is the highest
        /// reached because the list is ascending. Progress 30 with thresholds 0/10/25/50/100 gives
        /// 25. If no stage matches, it falls back to the first stage, and a null list gives null.
        /// </summary>
        private ScenaryMilestone GetScenary(int progress) =>
            _scenaryMilestones?.LastOrDefault(s => progress >= s.Progress) ?? _scenaryMilestones?.FirstOrDefault();
        private void UpdateAcornProgress() {
            // The cast drops fractional progress, so 24.9 counts as 24 and stays below a threshold
            // of 25.
            var milestone = GetScenary((int)_challengeInfo.GetChaseProgress());
            milestone?.Show();
        }

        /// <summary>
        /// Uses the same filter and sort as the stages, so line N matches stage N+1. Unlike the
        /// stages, any count is accepted here. A null list does nothing through ?., and missions
        /// beyond the third are dropped by the index check.
        /// </summary>
        private void RenderProgressTooltip() {
            var mission = _challengeInfo.Mission?.FindAll(m => m.Coins > 0).OrderBy(m => m.Value).ToList();
            if (mission?.Count == 0) {
                return;
            }
            // The counter is incremented once per mission in sorted order, giving each mission its
            // line index.
            var counter = 0;
            mission?.ForEach(m => RenderMissionWithRewardProgress(m, counter++));
        }

        private void RenderMissionWithRewardProgress(ChallengeMission mission, int index) {
            // Guards against more missions than lines; only three lines exist.
            if (index >= _progressLines.Count) {
                return;
            }

            var line = _progressLines[index];
            line.Complete(mission.IsCompleted);
            // Invariant culture keeps the decimal separator the same on every device.
            line.Progress.TextRenderer.Text = mission.Value.ToString(CultureInfo.InvariantCulture);
            line.Reward.TextRenderer.Text = mission.Coins.ToShortNotation();
        }

        private void AnimateAcornsProgress() {
            // Re-read on each open, so the badge reflects the challenge data set by the latest
            // InitializeData.
            var progress = _challengeInfo.GetChaseProgress();
            var goal = _challengeInfo.GetChaseGoal();
            _progressAnimator = new Animator(Game.FramePulse);
            // The count-up runs from 0 to the current progress. Per-step values redraw the badge,
            // and the completion callback redraws with the exact progress, so the last frame shows
            // the true value rather than an interpolated one. Progress 0 gives a duration of 0.
            _progressAnimator.LinearInterpolation(
                Math.Min((float)(ProgressAnimationTime * progress), MaxProgressAnimationTime), 
                0,
                (float)progress,
                f => RenderProgressLine(f, goal),
                () => RenderProgressLine(progress, goal)
            );
            AnimPartic_Anim();
        }

        private void RenderProgressLine(double currentProgress, double totalProgress) {
            // Two-digit values need the wider layout. For example, 9.6 uses the short layout and
            // 10 uses the long one.
            if (currentProgress >= 10.0) {
                ProgressIndicator_Long();
            }
            else {
                ProgressIndicator_Short();
            }
            _progressIndicatortxt.TextRenderer.Text = GetTextValue(currentProgress);
            _progressIndicatorTotaltxt.TextRenderer.Text = GetTextValue(totalProgress);
            // The badge maximum is the chase goal, so the bar fills in proportion to progress
            // divided by goal.
            _progressBadge.Numeric.Max = (float)totalProgress;
            _progressBadge.Numeric.Value = (float)currentProgress;
        }

        /// <summary>
        /// State maps are built after base initialization, which runs InitializeComponents, because
        /// the progress lines wrap text nodes found there.
        /// </summary>
        protected override void OnInitialize() {
            base.OnInitialize();
            InitStateMaps();
        }

        private void InitStateMaps() {
            // Keys are chest TypeIds as they come from ChestInfo; each maps to one of the nine
            // chest looks.
            _chestStates = new Dictionary<int, Action> {
                                                         {21, Chests_Chest1},
                                                         {22, Chests_Chest2},
                                                         {3, Chests_Chest3},
                                                         {4, Chests_Chest4},
                                                         {5, Chests_Chest5},
                                                         {7, Chests_Chest6},
                                                         {8, Chests_Chest7},
                                                         {23, Chests_Chest8},
                                                         {24, Chests_Chest9}
                                                     };
            // Each line pairs a progress text and a coin text with an action that switches its
            // done_N marker between done and in-progress.
            _progressLines = new List<ChallengeChaseProgressTooltipLine>
                             {
                                 new ChallengeChaseProgressTooltipLine(_progress_txt_1, _coins_txt, t => {
                                                                                                      if (t) {
                                                                                                          Done1_Done();
                                                                                                      }
                                                                                                      else {
                                                                                                          Done1_Progress();
                                                                                                      }
                                                                                                  }),
                                 new ChallengeChaseProgressTooltipLine(_progress_txt_2, _coins_txt_2, t => {
                                                                                                      if (t) {
                                                                                                          Done2_Done();
                                                                                                      }
                                                                                                      else {
                                                                                                          Done2_Progress();
                                                                                                      }
                                                                                                  }),
                                 new ChallengeChaseProgressTooltipLine(_progress_txt_3, _coins_txt_3, t => {
                                                                                                      if (t) {
                                                                                                          Done3_Done();
                                                                                                      }
                                                                                                      else {
                                                                                                          Done3_Progress();
                                                                                                      }
                                                                                                  })
                             };
        }

        /// <summary>
        /// A null chest leaves the chest look untouched. A known TypeId picks its look, and any
        /// other id shows the default chest. The coin total is always written, so Reward must be
        /// set.
        /// </summary>
        private void RenderReward() {
            if (_chestInfo != null) {
                if (_chestStates.ContainsKey(_chestInfo.TypeId)) {
                    _chestStates[_chestInfo.TypeId]();
                }
                else {
                    Chests_Default();
                }
            }

            _coinsNumberCoinsNumber.TextRenderer.Text = _challengeInfo.Reward.Coins.ToCommaSeparatedString();
        }

        /// <summary>
        /// Ends a pending first-run wait, so the tooltip does not open on a closed popup.
        /// </summary>
        private void OnPopupClosed(bool result) {
            _cts.Cancel();
        }

        /// <summary>
        /// The popup disposes the tooltip controller it was given in InitContent, so that
        /// controller must not be reused after this.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                _tooltipController.Dispose();
                _progressAnimator?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Event names sent to the scene state machines; each must match a state name defined in
        /// the scene file.
        /// </summary>
        public static class States
        {
            public const string Map1 = "map_1";
            public const string Map2 = "map_2";
            public const string Map3 = "map_3";
            public const string Map4 = "map_4";
            public const string Map5 = "map_5";
            public const string Static = "static";
            public const string Anim = "anim";
            public const string Progress = "progress";
            public const string Done = "done";
            public const string Default = "default";
            public const string Short = "short";
            public const string Long = "long";
            public const string InProgress = "inProgress";
            public const string Complete = "complete";
            public const string Up = "up";
            public const string Day = "day";
            public const string Hours = "hours";
            public const string Chest1 = "chest_1";
            public const string Chest2 = "chest_2";
            public const string Chest3 = "chest_3";
            public const string Chest4 = "chest_4";
            public const string Chest5 = "chest_5";
            public const string Chest6 = "chest_6";
            public const string Chest7 = "chest_7";
            public const string Chest8 = "chest_8";
            public const string Chest9 = "chest_9";
        }

        /// <summary>
        /// The Bg_MapN methods switch the background to stage N. Each stage action pairs one with
        /// the matching MapN_Static or MapN_Anim.
        /// </summary>
        public void Bg_Map1() {
            _bg.StateMachine.SendEvent(States.Map1);
        }

        public void Bg_Map2() {
            _bg.StateMachine.SendEvent(States.Map2);
        }

        public void Bg_Map3() {
            _bg.StateMachine.SendEvent(States.Map3);
        }

        public void Bg_Map4() {
            _bg.StateMachine.SendEvent(States.Map4);
        }

        public void Bg_Map5() {
            _bg.StateMachine.SendEvent(States.Map5);
        }

        /// <summary>
        /// The MapN methods set the look of the map inside the background for stage N, either still
        /// or animated.
        /// </summary>
        public void Map1_Static() {
            _map_1.StateMachine.SendEvent(States.Static);
        }

        public void Map1_Anim() {
            _map_1.StateMachine.SendEvent(States.Anim);
        }

        public void Map2_Anim() {
            _map_2.StateMachine.SendEvent(States.Anim);
        }

        public void Map2_Static() {
            _map_2.StateMachine.SendEvent(States.Static);
        }

        public void Map3_Anim() {
            _map_3.StateMachine.SendEvent(States.Anim);
        }

        public void Map3_Static() {
            _map_3.StateMachine.SendEvent(States.Static);
        }

        public void Map4_Anim() {
            _map_4.StateMachine.SendEvent(States.Anim);
        }

        public void Map4_Static() {
            _map_4.StateMachine.SendEvent(States.Static);
        }

        public void Map5_Anim() {
            _map_5.StateMachine.SendEvent(States.Anim);
        }

        public void Map5_Static() {
            _map_5.StateMachine.SendEvent(States.Static);
        }

        /// <summary>
        /// The DoneN methods switch the marker of mission line N; the progress lines call them with
        /// the mission's completion flag.
        /// </summary>
        public void Done1_Progress() {
            _done_1.StateMachine.SendEvent(States.Progress);
        }

        public void Done1_Done() {
            _done_1.StateMachine.SendEvent(States.Done);
        }

        public void Done2_Progress() {
            _done_2.StateMachine.SendEvent(States.Progress);
        }

        public void Done2_Done() {
            _done_2.StateMachine.SendEvent(States.Done);
        }

        public void Done3_Progress() {
            _done_3.StateMachine.SendEvent(States.Progress);
        }

        public void Done3_Done() {
            _done_3.StateMachine.SendEvent(States.Done);
        }

        /// <summary>
        /// Particle effect states; AnimPartic_Anim is started with every badge count-up.
        /// </summary>
        public void AnimPartic_Default() {
            _anim_partic.StateMachine.SendEvent(States.Default);
        }

        public void AnimPartic_Anim() {
            _anim_partic.StateMachine.SendEvent(States.Anim);
        }

        /// <summary>
        /// Badge text layouts; RenderProgressLine picks between them at a progress of 10.
        /// </summary>
        public void ProgressIndicator_Short() {
            _progressIndicator.StateMachine.SendEvent(States.Short);
        }

        public void ProgressIndicator_Long() {
            _progressIndicator.StateMachine.SendEvent(States.Long);
        }

        /// <summary>
        /// Description text states; InitializeData sends Complete when the challenge is completed.
        /// </summary>
        public void LibertyDiscriptionTxtStates_InProgress() {
            _libertyDiscriptionTxtStates.StateMachine.SendEvent(States.InProgress);
        }

        public void LibertyDiscriptionTxtStates_Complete() {
            _libertyDiscriptionTxtStates.StateMachine.SendEvent(States.Complete);
        }

        public void CloseBtn_Up() {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// Timer layouts chosen by UpdateTimer: one with days, one without.
        /// </summary>
        public void Timer_Day() {
            _timer.StateMachine.SendEvent(States.Day);
        }

        public void Timer_Hours() {
            _timer.StateMachine.SendEvent(States.Hours);
        }

        public void Info_Up() {
            _info.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// Chest looks; RenderReward picks one through _chestStates, with Default for unknown ids.
        /// </summary>
        public void Chests_Default() {
            _chests.StateMachine.SendEvent(States.Default);
        }

        public void Chests_Chest1() {
            _chests.StateMachine.SendEvent(States.Chest1);
        }

        public void Chests_Chest2() {
            _chests.StateMachine.SendEvent(States.Chest2);
        }

        public void Chests_Chest3() {
            _chests.StateMachine.SendEvent(States.Chest3);
        }

        public void Chests_Chest4() {
            _chests.StateMachine.SendEvent(States.Chest4);
        }

        public void Chests_Chest5() {
            _chests.StateMachine.SendEvent(States.Chest5);
        }

        public void Chests_Chest6() {
            _chests.StateMachine.SendEvent(States.Chest6);
        }

        public void Chests_Chest7() {
            _chests.StateMachine.SendEvent(States.Chest7);
        }

        public void Chests_Chest8() {
            _chests.StateMachine.SendEvent(States.Chest8);
        }

        public void Chests_Chest9() {
            _chests.StateMachine.SendEvent(States.Chest9);
        }

        /// <summary>
        /// Nodes are looked up by id inside their parents, so each parent must be assigned before
        /// its children. For example, _indicator comes from _indicatorMc, and _progressBadge comes
        /// from _indicator.
        /// </summary>
        protected override void InitializeComponents() {
            _rootStm = _sceneObject.FindById<ControlNode>("RootStm");
            _bg = _rootStm.FindById<ControlNode>("bg");
            _tooltip_progress = _rootStm.FindById<ContainerNode>("tooltip_progress");
            _badges = _rootStm.FindById<ContainerNode>("Badges");
            _anim_partic = _rootStm.FindById<ControlNode>("anim_partic");
            _counter = _rootStm.FindById<ControlNode>("counter");
            _info_panel_bg = _rootStm.FindById<SpriteNode>("info_panel_bg");
            _info_panel = _rootStm.FindById<ContainerNode>("info_panel");
            _closeBtn = _rootStm.FindById<ButtonNode>("CloseBtn");
            _topStringContainer = _rootStm.FindById<ContainerNode>("topStringContainer");
            _timer = _rootStm.FindById<ControlNode>("Timer");
            _info = _rootStm.FindById<ButtonNode>("info");
            _chests = _rootStm.FindById<ControlNode>("chests");
            _tooltipsPlaceholder = _rootStm.FindById<ContainerNode>("tooltipsPlaceholder");
            _map_1 = _bg.FindById<ControlNode>("map_1");
            _map_2 = _bg.FindById<ControlNode>("map_2");
            _map_3 = _bg.FindById<ControlNode>("map_3");
            _map_4 = _bg.FindById<ControlNode>("map_4");
            _map_5 = _bg.FindById<ControlNode>("map_5");
            _done_1 = _tooltip_progress.FindById<ControlNode>("done_1");
            _done_2 = _tooltip_progress.FindById<ControlNode>("done_2");
            _done_3 = _tooltip_progress.FindById<ControlNode>("done_3");
            _progress_txt_1 = _tooltip_progress.FindById<BitmapTextNode>("progress_txt_1");
            _progress_txt_2 = _tooltip_progress.FindById<BitmapTextNode>("progress_txt_2");
            _progress_txt_3 = _tooltip_progress.FindById<BitmapTextNode>("progress_txt_3");
            _coins_txt = _tooltip_progress.FindById<BitmapTextNode>("coins_txt");
            _coins_txt_2 = _tooltip_progress.FindById<BitmapTextNode>("coins_txt_2");
            _coins_txt_3 = _tooltip_progress.FindById<BitmapTextNode>("coins_txt_3");
            _indicatorMc = _badges.FindById<ControlNode>("IndicatorMc");
            _progress = _counter.FindById<ContainerNode>("Progress");
            _libertyDiscriptionTxtStates = _info_panel.FindById<ControlNode>("libertyDiscriptionTxtStates");
            _coinsBalans = _topStringContainer.FindById<ContainerNode>("CoinsBalans");
            _timerTxtHours = _timer.FindById<BitmapTextNode>("timerTxtHours");
            _timerTxtMinute = _timer.FindById<BitmapTextNode>("timerTxtMinute");
            _timerTxtSeconds = _timer.FindById<BitmapTextNode>("timerTxtSeconds");
            _indicator = _indicatorMc.FindById<WidgetNode>("Indicator");
            _progressIndicator = _progress.FindById<ControlNode>("ProgressIndicator");
            _coinsNumber = _coinsBalans.FindById<ContainerNode>("CoinsNumber");
            _progressBadge = _indicator.FindById<ProgressBarNode>("ProgressBadge");
            _progressIndicatortxt = _progressIndicator.FindById<BitmapTextNode>("ProgressIndicatortxt");
            _progressIndicatorTotaltxt = _progressIndicator.FindById<BitmapTextNode>("ProgressIndicatorTotaltxt");
            _coinsNumberCoinsNumber = _coinsNumber.FindById<BitmapTextNode>("CoinsNumber");
            _indicatorBg = _progressBadge.FindById<SpriteNode>("IndicatorBg");

            base.InitializeComponents();
        }
    }
}
