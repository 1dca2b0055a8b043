/*
 * Drives a pachinko mini-game screen: it lays out the play field, styles twelve tubes and the ball
 * from an UltraZoneConfiguration, runs the opening ticket and coin animations, and turns screen
 * button clicks into its own events. Init must run first, because every member that reads Screen,
 * Border or the drop limits depends on it. The opening runs as a chain. The screen's
 * InventoryAnimationStarting event leads to the ticket spend, progress and counting animations,
 * and its InventoryHidden event leads to moving the ball to the drop button. Either path ends by
 * raising StartAnimationsCompleted. After a drop, Replay and ReplayAnimations reapply a new
 * configuration and restart that chain in Replay mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Pachinko;
using ZALVETIA.Common.UI.UserInterface.LotteryTickets;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Evtero.Utils;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UserInterface.Pachinko
{
    public class PachinkoScreenController : IDisposable
    {
        /// <summary>
        /// Wait passed to GameTimer.Wait, driven by the frame pulse, between adding the ticket
        /// inventory and starting the spend and counting animations.
        /// </summary>
        private const int ShowTicketsInventoryDuration = 1000;
        /// <summary>
        /// Progress bar fractions for each ball colour, used by GetTicketAmountProgress: blue fills
        /// 0 to 0.47, red (pink) fills 0.48 to 0.77, and yellow always fills to 1.
        /// </summary>
        private const float MaxBlueProgressBarValue = 0.47f;
        private const float MinPinkProgressBarValue = 0.48f;
        private const float MaxPinkProgressBarValue = 0.77f;

        private readonly IUiControlFactory _uiControlFactory;
        private readonly ILotteryTicketsScreenFactory _lotteryFactory;
        private readonly IFramePulse _framePulse;

        /// <summary>
        /// Replaced by Replay. When it is null, SetConfiguration skips all styling.
        /// </summary>
        private UltraZoneConfiguration _configuration;

        /// <summary>
        /// Obtained anew from the lottery factory on each SetTicketsCountAsync call and added under
        /// Screen.TicketsHolder.
        /// </summary>
        private ITicketInventoryUiControl _ticketsInventoryUiControl;

        /// <summary>
        /// Tickets left after paying the required amount, computed as _ticketsCount minus
        /// _requiredTicketsCount and passed to SpendTickets.
        /// </summary>
        private int _leftTicketsCount;
        /// <summary>
        /// Last non-zero ticket count. A zero passed to SetTicketsCountAsync keeps the previous
        /// value.
        /// </summary>
        private int _ticketsCount;
        private int _requiredTicketsCount;
        private BallTypes _ballColor;
        /// <summary>
        /// Duration taken from the inventory control's SpendTicketsDuration. It is shared by the
        /// progress bar and the counting animators so that all of them finish together. It stays
        /// zero until SetTicketsCountAsync has run once.
        /// </summary>
        private int _ticketsAnimationDuration;

        /// <summary>
        /// Both fields belong to the latest CountingProgressAsync call, so only one progress
        /// animation can be awaited at a time.
        /// </summary>
        private ActionActivator _actionActivator;
        private TaskCompletionSource<bool> _countingAnimationCompletedSource;
        /// <summary>
        /// Chooses the opening flow. ForTickets also spends tickets, Teaser skips the jackpot count
        /// and the hand-off to the drop button, and Replay adds the redrop trail.
        /// </summary>
        private PachinkoOpeningType _openingType;

        public PachinkoMiniGameScreen Screen { get; private set; }

        /// <summary>
        /// Filled by InitializeTubeInfo with one entry per screen tube. Index i lines up with
        /// _configuration.Tubes[i] in ConfigureTubes, DimTubesAnimations and the win methods.
        /// </summary>
        public IList<TubeItem> Tubes { get; } = new List<TubeItem>();

        public string PathInfo
        {
            get { return Screen.PathNumberInput.TextLineRenderer.Text; }
            set { Screen.PathNumberInput.TextLineRenderer.Text = value; }
        }

        public AbstractNode JackpotObstacle => Screen.JackpotObstacle;

        public IEnumerable<AbstractNode> PinObstacles => Screen.PinObstacles;

        public IEnumerable<AbstractNode> RoundObstacles => Screen.RoundObstacles;

        public IEnumerable<AbstractNode> LineObstacles => Screen.LineObstacles;

        public IEnumerable<AbstractNode> TubeSeparators => Screen.TubeSeparators;

        public IEnumerable<AbstractNode> ClearObstacles => Screen.ClearObstacles;

        /// <summary>
        /// Field rectangle shrunk by the ball radius on every side, so it bounds the ball's centre
        /// rather than its edge. It is set once in Init.
        /// </summary>
        public RectangleF Border { get; private set; }

        /// <summary>
        /// Half the ball's bounding width, read live from the screen node.
        /// </summary>
        public float BallRadius => Screen.Ball.BoundingRect.Width / 2;

        public Vector2D MinDropPointPosition { get; private set; }

        public Vector2D MaxDropPointPosition { get; private set; }

        public Vector2D MinDropTubePosition { get; private set; }

        public Vector2D MaxDropTubePosition { get; private set; }

        /// <summary>
        /// Computed once in Init as twice the paddle's X at that moment. For example, a paddle at X
        /// 150 gives 300.
        /// </summary>
        public float JackpotPaddleRightPosition { get; private set; }

        public Size JackpotPaddleSize => Screen.JackpotPaddle.BoundingRect.Size();

        public Size FieldSize => Screen.Border.BoundingRect.Size();

        public Vector2D BallPosition
        {
            get { return Screen.Ball.TransformModel.Position; }
            set { Screen.Ball.TransformModel.Position = value; }
        }

        /// <summary>
        /// Moves the lower and upper jackpot paddles to the same position, so the two layers never
        /// drift apart.
        /// </summary>
        public Vector2D JackpotPaddlePosition
        {
            get { return Screen.JackpotPaddle.TransformModel.Position; }
            set
            {
                Screen.JackpotPaddle.TransformModel.Position = value;
                Screen.JackpotUpperPaddle.TransformModel.Position = value;
            }
        }

        public Vector2D DropTubePosition
        {
            get { return Screen.DropTube.TransformModel.Position; }
            set { Screen.DropTube.TransformModel.Position = value; }
        }

        public bool BallVisibility
        {
            get { return Screen.Ball.Visible; }
            set { Screen.Ball.Visible = value; }
        }

        /// <summary>
        /// Screen text that Init hides. Setting it changes the text but does not make it visible.
        /// </summary>
        public string TestInformation
        {
            set { Screen.TestInfo.TextRenderer.Text = value; }
            get { return Screen.TestInfo.TextRenderer.Text; }
        }

        /// <summary>
        /// Raised after the drop button click has disabled the other buttons, dimmed the tubes and
        /// hidden the drop button.
        /// </summary>
        public event Action DropClicked;
        public event Action InfoClicked;
        /// <summary>
        /// Raised once per opening: from the Teaser branch, from the zero-ticket branch, or after
        /// the ball reaches the drop button.
        /// </summary>
        public event Action StartAnimationsCompleted;
        public event Action CloseClicked;
        public event Action CollectTicketsClicked;

        public PachinkoScreenController(IUiControlFactory uiControlFactory,
            ILotteryTicketsScreenFactory lotteryFactory,
            IFramePulse framePulse)
        {
            _uiControlFactory = uiControlFactory;
            _lotteryFactory = lotteryFactory;
            _framePulse = framePulse;
        }

        /// <summary>
        /// Fire-and-forget wrapper, so callers cannot await it or observe its exceptions.
        /// </summary>
        public async void SetTicketsCount(int ticketsCount)
        {
            await SetTicketsCountAsync(ticketsCount);
        }

        /// <summary>
        /// Stores the count, asks the factory for an inventory control, attaches it to the screen
        /// and shows the count and the requirement. The await means the control and the animation
        /// duration are ready only after the factory task completes. For example, with an Init
        /// count of 5 and a requirement of 2, a call with 0 keeps 5 and sets the left count to 3.
        /// </summary>
        private async Task SetTicketsCountAsync(int ticketsCount)
        {
            if (ticketsCount != 0)
            {
                _ticketsCount = ticketsCount;
            }

            // Recomputed on every call, even when the count is unchanged, so a new requirement set
            // through Init is always reflected.
            _leftTicketsCount = _ticketsCount - _requiredTicketsCount;

            _ticketsInventoryUiControl = await _lotteryFactory.GetLotteryTicketUiControl();
            _ticketsAnimationDuration = _ticketsInventoryUiControl.SpendTicketsDuration;

            // The factory returns an interface, and the cast to AbstractNode is what lets it be
            // placed in the scene graph.
            Screen.TicketsHolder.AddChild((AbstractNode)_ticketsInventoryUiControl);

            _ticketsInventoryUiControl.SetValue(_ticketsCount);
            _ticketsInventoryUiControl.SetRequiredValue(_requiredTicketsCount);
        }

        /// <summary>
        /// Stores the session inputs and derives the field geometry from screen nodes. It then
        /// builds the tube list, subscribes to the screen's inventory and collect events and
        /// applies the configuration. The Drop, Info and Close buttons are not wired here; the
        /// Enable methods wire them.
        /// </summary>
        public void Init(PachinkoMiniGameScreen screen,
             UltraZoneConfiguration configuration, int ticketsCount, int requiredTicketsCount,
            PachinkoOpeningType openingType)
        {
            Screen = screen;
            _configuration = configuration;
            _requiredTicketsCount = requiredTicketsCount;
            _ticketsCount = ticketsCount;
            _openingType = openingType;

            // Example: a border at (0, 0) of size 500 by 800 with a ball radius of 10 gives the
            // rectangle (10, 10, 480, 780).
            Border = new RectangleF(Screen.Border.TransformModel.PositionX + BallRadius,
                            Screen.Border.TransformModel.PositionY + BallRadius,
                            Screen.Border.BoundingRect.Width - (2 * BallRadius),
                            Screen.Border.BoundingRect.Height - (2 * BallRadius));

            JackpotPaddleRightPosition = JackpotPaddlePosition.X * 2;

            // Must run before SetConfiguration, because ConfigureTubes iterates over the Tubes
            // list it fills.
            InitializeTubeInfo();

            Screen.InventoryAnimationStarting += InventorySpendTicketAnimationAsync;

            Screen.InventoryHidden += MoveBallToButtonAnimationsAsync;

            Screen.CollectTicketsButton.Clicked += OnCollectTicketsClicked;
            int tubeWidth = Screen.DropTube.BoundingRect.Width;

            // The maximum tube position is shifted left by one tube width, and the drop points sit
            // half a tube width right of the tube positions. Example: min X 100, max X 900 and
            // width 60 give tube X 100 to 840 and drop point X 130 to 870.
            MinDropTubePosition = Screen.DropPointMin.TransformModel.Position;
            MaxDropTubePosition = Screen.DropPointMax.TransformModel.Position - new Vector2D(tubeWidth, 0);
            MinDropPointPosition = MinDropTubePosition + new Vector2D(tubeWidth / 2f, 0);
            MaxDropPointPosition = MaxDropTubePosition + new Vector2D(tubeWidth / 2f, 0);

            Screen.RequiredTicketsCount = requiredTicketsCount;

            // Applies the ball skins, the minimum value labels, the tube styling and the left
            // panel, in that order. It does nothing when the configuration is null.
            SetConfiguration();

            // The path input and the test text start hidden and inactive. PathInfo and
            // TestInformation still read and write their text.
            Screen.PathNumberInput.Active = false;
            Screen.PathInputContainer.Visible = false;
            Screen.TestInfo.Visible = false;
        }

        /// <summary>
        /// Shared by Init and Replay. ConfigureUiForBallType must come before any code that reads
        /// _ballColor.
        /// </summary>
        private void SetConfiguration()
        {
            if (_configuration == null)
            {
                return;
            }

            ConfigureUiForBallType();

            SetBallMinValues();

            ConfigureTubes();

            ConfigureLeftPanel();
        }

        /// <summary>
        /// Handler for the screen's InventoryHidden event, also started directly by
        /// ReplayAnimations. In Replay mode it first plays the redrop trail. It then moves the ball
        /// to the drop button, shows the button and raises StartAnimationsCompleted.
        /// </summary>
        private async void MoveBallToButtonAnimationsAsync()
        {
            if (_openingType == PachinkoOpeningType.Replay)
            {
                Screen.Trail_Redrop();
            }

            await Screen.MoveActiveBallToDropButton(_ballColor);
            await Screen.ShowDropButton(_ballColor);

            StartAnimationsCompleted?.Invoke();
        }

        /// <summary>
        /// Counts the tickets value, and except in Teaser mode the jackpot value, up from 0 in
        /// parallel over the shared animation duration, with the counting sound on for the whole
        /// span. In Teaser mode a completed task stands in for the jackpot count so that WhenAll
        /// still waits only for the tickets count.
        /// </summary>
        private async Task CountingCoinsAsync()
        {
            Screen.CountingSound_On();

            Task<bool> jackpotCountingTask = _openingType != PachinkoOpeningType.Teaser
                ? new CountingAnimator(0, _configuration.Jackpot, Screen.JackpotValue, "{0}") { CountingDuration = _ticketsAnimationDuration }.StartAsync()
                : Task.FromResult(true);

            var ticketsCountingTask = new CountingAnimator(0, _configuration.TicketsValue, Screen.TicketsValue, "{0}")
            { CountingDuration = _ticketsAnimationDuration }.StartAsync();
            await Task.WhenAll(ticketsCountingTask, jackpotCountingTask);

            Screen.CountingSound_Off();
        }

        /// <summary>
        /// Handler for the screen's InventoryAnimationStarting event. It refreshes the inventory
        /// first, because the animation duration it reads comes from that control. With no tickets
        /// it jumps straight to completion and the tooltip. Otherwise it waits, runs the spend,
        /// progress and counting animations together, and then branches on the opening type.
        /// </summary>
        private async void InventorySpendTicketAnimationAsync(int ticketsCount)
        {
            await SetTicketsCountAsync(ticketsCount);

            // Tests the stored count, not the argument. A zero argument keeps the earlier count,
            // so this branch is taken only if no non-zero count was ever set.
            if (_ticketsCount == 0)
            {
                InventorySpendTicketAnimationWithoutAsync();

                return;
            }

            await GameTimer.Wait(ShowTicketsInventoryDuration, _framePulse);

            // Only ForTickets openings animate spending tickets from the inventory down to the
            // left count. Other types show just the progress bar and the counters.
            if (_openingType == PachinkoOpeningType.ForTickets)
            {
                await Task.WhenAll(
                    _ticketsInventoryUiControl?.SpendTickets(_leftTicketsCount),
                    CountingProgressAsync(GetTicketAmountProgress()),
                    CountingCoinsAsync());
            }
            else
            {
                await Task.WhenAll(CountingProgressAsync(GetTicketAmountProgress()), CountingCoinsAsync());
            }

            // Non-Teaser openings hide the inventory and do not raise completion here;
            // MoveBallToButtonAnimationsAsync raises it after the screen reports InventoryHidden.
            // Teaser openings raise it immediately.
            if (_openingType != PachinkoOpeningType.Teaser)
            {
                Screen.HideTicketInventory();
            }
            else
            {
                StartAnimationsCompleted?.Invoke();
            }

            await Screen.ShowActiveBallInSideTube(_ballColor);

            // Only Teaser openings end with the collect tooltip, after the ball appears in the
            // side tube.
            if (_openingType == PachinkoOpeningType.Teaser)
            {
                Screen.CollectTicketsTooltip_Show();
            }
        }

        /// <summary>
        /// Used when there are no tickets to animate. It ends the opening at once and points the
        /// player to collecting tickets.
        /// </summary>
        private void InventorySpendTicketAnimationWithoutAsync()
        {
            StartAnimationsCompleted?.Invoke();
            Screen.CollectTicketsTooltip_Show();
        }

        /// <summary>
        /// Animates the tickets progress bar from 0 to the given fraction over the shared duration,
        /// using an action driven by the frame pulse. It returns when the activator's Ended event
        /// completes the task source. A new call replaces the activator and the task source.
        /// </summary>
        public async Task<bool> CountingProgressAsync(float progressFinalValue)
        {
            _countingAnimationCompletedSource = new TaskCompletionSource<bool>();

            _actionActivator = new ActionActivator(_framePulse);

            var progressBarAnimation = new InterpolateIntervalAction<float>().WithParameters(_ticketsAnimationDuration, 0,
                    progressFinalValue, MathHelper.LinearInterpolation);

            progressBarAnimation.ValueChange += (float v) => { Screen.TicketsValueProgress.Numeric.Value = v; };

            _actionActivator.Action = new Evtero.Actions.Interval.SequenceInterval(new IntervalAction(progressBarAnimation));

            _actionActivator.Start();
            // Ended is subscribed after Start, and OnActionActivatorEnded removes the handler
            // again so the activator does not keep a reference to this controller.
            _actionActivator.Ended += OnActionActivatorEnded;

            return await _countingAnimationCompletedSource.Task;
        }

        /// <summary>
        /// Dims the tubes whose colour differs from the ball's and hides their content, leaving
        /// only the matching tubes highlighted, then plays the dimming sound. It walks the
        /// configuration's tube list, so it assumes that list is no longer than Tubes.
        /// </summary>
        private void DimTubesAnimations()
        {
            for (int i = 0; i < _configuration.Tubes.Count; i++)
            {
                if (_configuration.Tubes[i].TypeId != _configuration.BallTypeId)
                {
                    Tubes[i].Dim();
                    Tubes[i].HideContent();
                }
            }

            Screen.TubesDimmingSound_On();
        }

        /// <summary>
        /// TrySetResult does nothing if the task has already completed.
        /// </summary>
        private void OnActionActivatorEnded()
        {
            _actionActivator.Ended -= OnActionActivatorEnded;
            _countingAnimationCompletedSource.TrySetResult(true);
        }

        /// <summary>
        /// Maps the configured tickets value to a progress bar fraction for the current ball
        /// colour. Yellow always returns 1, and an unknown colour returns 0.
        /// </summary>
        private float GetTicketAmountProgress()
        {
            switch (_ballColor)
            {
                case BallTypes.Yellow:
                    return 1;
                case BallTypes.Blue:
                    // Blue maps its Min to Max range linearly onto 0 to 0.47. Example: Min 100,
                    // Max 300, value 200 gives an interval of 2 and a sector of 50, so 0.0047 × 50
                    // = 0.235.
                    float sectorInterval = (_configuration.MaxBlueValue - _configuration.MinBlueValue) / 100;
                    float relativeProgressBarValue = MaxBlueProgressBarValue / 100;
                    float sectorValue = (_configuration.TicketsValue - _configuration.MinBlueValue) / sectorInterval;
                    return relativeProgressBarValue * sectorValue;
                case BallTypes.Red:
                    // Red maps onto 0.48 to 0.77. Example: Min 1000, Max 2000, value 1500 gives an
                    // interval of 10 and a sector of 50, so 0.0029 × 50 + 0.48 = 0.625. Values
                    // outside Min to Max fall outside that band.
                    sectorInterval = (_configuration.MaxPinkValue - _configuration.MinPinkValue) / 100;
                    relativeProgressBarValue = (MaxPinkProgressBarValue - MinPinkProgressBarValue) / 100;
                    sectorValue = (_configuration.TicketsValue - _configuration.MinPinkValue) / sectorInterval;
                    return relativeProgressBarValue * sectorValue + MinPinkProgressBarValue;
            }

            return 0;
        }

        /// <summary>
        /// Unsubscribes itself first, so one enable allows one drop. EnableDropButton must be
        /// called again before the next drop. DropClicked is raised only after the drop button has
        /// finished hiding.
        /// </summary>
        private async void OnDropButtonClicked()
        {
            Screen.DropButton.Clicked -= OnDropButtonClicked;

            Screen.InfoButton_Dis();
            Screen.StartButton_Dis();

            Screen.LeftSide_LeftHide();
            Screen.RightSide_RightHide();

            DimTubesAnimations();

            await Screen.HideDropButton();

            DropClicked?.Invoke();
        }

        private void OnInfoButtonClicked()
        {
            InfoClicked?.Invoke();
        }

        private void OnCloseButtonClicked()
        {
            CloseClicked?.Invoke();
        }

        private void OnCollectTicketsClicked()
        {
            CollectTicketsClicked?.Invoke();
        }

        /// <summary>
        /// Builds one TubeItem for each of the twelve screen tubes (indices 0 to 11), with its
        /// multiplier, pot holder, three colour skins, boost, win, dim and ultra-win animations,
        /// and a reset callback. The reset callback returns the tube's animations to their initial
        /// state and hides the boost.
        /// </summary>
        private void InitializeTubeInfo()
        {
            Tubes.Add(new TubeItem(
                Screen.Tubes[0],
                Screen.Multipliers[0],
                Screen.PotHolders[0],
                Screen.Tube00tubeSkin_Pink,
                Screen.Tube00tubeSkin_Blue,
                Screen.Tube00tubeSkin_Gold,
                Screen.Tube00tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube00tubeSkintubeAnimation_Win,
                Screen.Tube00tubeSkintubeAnimation_Dim,
                Screen.Tube00tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube00tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube00tubeSkintubeAnimation_Init();
                                                           Screen.Tube00tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube00tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[1],
                Screen.Multipliers[1],
                Screen.PotHolders[1],
                Screen.Tube01tubeSkin_Pink,
                Screen.Tube01tubeSkin_Blue,
                Screen.Tube01tubeSkin_Gold,
                Screen.Tube01tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube01tubeSkintubeAnimation_Win,
                Screen.Tube01tubeSkintubeAnimation_Dim,
                Screen.Tube01tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube01tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube01tubeSkintubeAnimation_Init();
                                                           Screen.Tube01tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube01tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[2],
                Screen.Multipliers[2],
                Screen.PotHolders[2],
                Screen.Tube02tubeSkin_Pink,
                Screen.Tube02tubeSkin_Blue,
                Screen.Tube02tubeSkin_Gold,
                Screen.Tube02tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube02tubeSkintubeAnimation_Win,
                Screen.Tube02tubeSkintubeAnimation_Dim,
                Screen.Tube02tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube02tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube02tubeSkintubeAnimation_Init();
                                                           Screen.Tube02tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube02tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[3],
                Screen.Multipliers[3],
                Screen.PotHolders[3],
                Screen.Tube03tubeSkin_Pink,
                Screen.Tube03tubeSkin_Blue,
                Screen.Tube03tubeSkin_Gold,
                Screen.Tube03tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube03tubeSkintubeAnimation_Win,
                Screen.Tube03tubeSkintubeAnimation_Dim,
                Screen.Tube03tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube03tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube03tubeSkintubeAnimation_Init();
                                                           Screen.Tube03tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube03tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[4],
                Screen.Multipliers[4],
                Screen.PotHolders[4],
                Screen.Tube04tubeSkin_Pink,
                Screen.Tube04tubeSkin_Blue,
                Screen.Tube04tubeSkin_Gold,
                Screen.Tube04tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube04tubeSkintubeAnimation_Win,
                Screen.Tube04tubeSkintubeAnimation_Dim,
                Screen.Tube04tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube04tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube04tubeSkintubeAnimation_Init();
                                                           Screen.Tube04tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube04tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[5],
                Screen.Multipliers[5],
                Screen.PotHolders[5],
                Screen.Tube05tubeSkin_Pink,
                Screen.Tube05tubeSkin_Blue,
                Screen.Tube05tubeSkin_Gold,
                Screen.Tube05tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube05tubeSkintubeAnimation_Win,
                Screen.Tube05tubeSkintubeAnimation_Dim,
                Screen.Tube05tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube05tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube05tubeSkintubeAnimation_Init();
                                                           Screen.Tube05tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube05tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[6],
                Screen.Multipliers[6],
                Screen.PotHolders[6],
                Screen.Tube06tubeSkin_Pink,
                Screen.Tube06tubeSkin_Blue,
                Screen.Tube06tubeSkin_Gold,
                Screen.Tube06tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube06tubeSkintubeAnimation_Win,
                Screen.Tube06tubeSkintubeAnimation_Dim,
                Screen.Tube06tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube06tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube06tubeSkintubeAnimation_Init();
                                                           Screen.Tube06tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube06tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[7],
                Screen.Multipliers[7],
                Screen.PotHolders[7],
                Screen.Tube07tubeSkin_Pink,
                Screen.Tube07tubeSkin_Blue,
                Screen.Tube07tubeSkin_Gold,
                Screen.Tube07tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube07tubeSkintubeAnimation_Win,
                Screen.Tube07tubeSkintubeAnimation_Dim,
                Screen.Tube07tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube07tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube07tubeSkintubeAnimation_Init();
                                                           Screen.Tube07tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube07tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[8],
                Screen.Multipliers[8],
                Screen.PotHolders[8],
                Screen.Tube08tubeSkin_Pink,
                Screen.Tube08tubeSkin_Blue,
                Screen.Tube08tubeSkin_Gold,
                Screen.Tube08tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube08tubeSkintubeAnimation_Win,
                Screen.Tube08tubeSkintubeAnimation_Dim,
                Screen.Tube08tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube08tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube08tubeSkintubeAnimation_Init();
                                                           Screen.Tube08tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube08tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[9],
                Screen.Multipliers[9],
                Screen.PotHolders[9],
                Screen.Tube09tubeSkin_Pink,
                Screen.Tube09tubeSkin_Blue,
                Screen.Tube09tubeSkin_Gold,
                Screen.Tube09tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube09tubeSkintubeAnimation_Win,
                Screen.Tube09tubeSkintubeAnimation_Dim,
                Screen.Tube09tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube09tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube09tubeSkintubeAnimation_Init();
                                                           Screen.Tube09tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube09tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[10],
                Screen.Multipliers[10],
                Screen.PotHolders[10],
                Screen.Tube10tubeSkin_Pink,
                Screen.Tube10tubeSkin_Blue,
                Screen.Tube10tubeSkin_Gold,
                Screen.Tube10tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube10tubeSkintubeAnimation_Win,
                Screen.Tube10tubeSkintubeAnimation_Dim,
                Screen.Tube10tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube10tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube10tubeSkintubeAnimation_Init();
                                                           Screen.Tube10tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube10tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));

            Tubes.Add(new TubeItem(
                Screen.Tubes[11],
                Screen.Multipliers[11],
                Screen.PotHolders[11],
                Screen.Tube11tubeSkin_Pink,
                Screen.Tube11tubeSkin_Blue,
                Screen.Tube11tubeSkin_Gold,
                Screen.Tube11tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraShow,
                Screen.Tube11tubeSkintubeAnimation_Win,
                Screen.Tube11tubeSkintubeAnimation_Dim,
                Screen.Tube11tubeSkintubeAnimationTubeContent_Dim,
                Screen.Tube11tubeSkintubeAnimation_UltraWin,
                () =>
                                                       {
                                                           Screen.Tube11tubeSkintubeAnimation_Init();
                                                           Screen.Tube11tubeSkintubeAnimationTubeContent_Init();
                                                           Screen.Tube11tubeSkintubeAnimationTubeContenttubeUltraBoost_UltraHide();
                                                       }
            ));
        }

        private void ConfigureUiForBallType()
        {
            // The configuration's ball type id is cast straight to BallTypes. An id outside Blue,
            // Red and Yellow leaves the skins as they were and gives zero progress later.
            _ballColor = (BallTypes)_configuration.BallTypeId;

            switch (_ballColor)
            {
                case BallTypes.Blue:
                    Screen.DropBallSkin_Blue();
                    Screen.JackpotValueSkin_Blue();
                    Screen.MainBallSkin_Blue();
                    break;
                case BallTypes.Red:
                    Screen.DropBallSkin_Pink();
                    Screen.JackpotValueSkin_Pink();
                    Screen.MainBallSkin_Pink();
                    break;
                case BallTypes.Yellow:
                    Screen.DropBallSkin_Gold();
                    Screen.JackpotValueSkin_Gold();
                    Screen.MainBallSkin_Gold();
                    break;
            }
        }

        private void SetBallMinValues()
        {
            // Every label is filled, whatever the current ball colour.
            Screen.MinTicketsValueGold.TextRenderer.Text = _configuration.MinGoldValue.ToShortNotationWithComma();
            Screen.MinTicketsValuePink.TextRenderer.Text = _configuration.MinPinkValue.ToShortNotationWithComma();
            Screen.MinTicketsValueBlue.TextRenderer.Text = _configuration.MinBlueValue.ToShortNotationWithComma();
        }

        /// <summary>
        /// Clears the holder first so that Replay does not stack a second control on it. Rush picks
        /// take precedence over pots, and a tube with neither keeps an empty holder.
        /// </summary>
        private async Task ConfigureTubeRewardBenefit(TubeItem tube, TubeModel tubeConfiguration)
        {
            tube.PotHolder.RemoveAllChildren();

            if (tubeConfiguration.IsRushPicksAvalable)
            {
                var tubeExtraPickUiControl = await _uiControlFactory.CreateAndInitializeAsync<TubeExtraPickUiControl>();
                tubeExtraPickUiControl.SetAmount(tubeConfiguration.RushPicksAmount);
                tube.PotHolder.AddChild(tubeExtraPickUiControl);
            }
            else if (tubeConfiguration.IsPotsAvailable)
            {
                var tubePot = await _uiControlFactory.CreateAndInitializeAsync<TubePotUiControl>();
                tubePot.SetPotState(tubeConfiguration.PotPackageType);
                tube.PotHolder.AddChild(tubePot);
            }
        }

        /// <summary>
        /// Applies the multiplier text, the reward control, the colour skin and the boost to each
        /// tube, in list order. Because it is async void and awaits each reward control, it returns
        /// to SetConfiguration at the first incomplete await and the remaining tubes finish later.
        /// </summary>
        private async void ConfigureTubes()
        {
            for (int i = 0; i < Tubes.Count; i++)
            {
                TubeItem tube = Tubes[i];
                TubeModel tubeConfiguration = _configuration.Tubes[i];
                tube.MultiplierText.TextRenderer.Text = _configuration.Tubes[i].Multiplier.ToString();
                await ConfigureTubeRewardBenefit(tube, _configuration.Tubes[i]);
                // The tube's own type id sets its skin; Red uses the pink skin and Yellow the
                // gold. An unknown id leaves the skin unchanged.
                switch ((BallTypes)tubeConfiguration.TypeId)
                {
                    case BallTypes.Blue:
                        tube.Blue();
                        break;
                    case BallTypes.Red:
                        tube.Pink();
                        break;
                    case BallTypes.Yellow:
                        tube.Gold();
                        break;
                }

                if (tubeConfiguration.IsBoost)
                {
                    tube.Boost();
                }
            }
        }

        private void ConfigureLeftPanel()
        {
            // The left panel shows the ultra-boost content when at least one configured tube is a
            // boost tube, and shows empty content otherwise.
            if (_configuration.Tubes.Any(t => t.IsBoost))
            {
                Screen.LeftSideContent_UltraBoost();
            }
            else
            {
                Screen.LeftSideContent_Empty();
            }
        }

        /// <summary>
        /// Plays a tube win only when the ball landed on the tube that matches it. Boost tubes get
        /// the ultra variant. The win music plays in every case, including a miss.
        /// </summary>
        public void TubeWinAnimation(DropBallDto dropBallResult)
        {
            if (dropBallResult.LandedOnCorrespondedTube)
            {
                if (_configuration.Tubes[dropBallResult.TubeId].IsBoost)
                {
                    Tubes[dropBallResult.TubeId].WinUltraBoost();
                }
                else
                {
                    Tubes[dropBallResult.TubeId].Win();
                }
            }

            Screen.BackgroundMusic_Win();
        }

        public void TubeStoppedAnimation()
        {
            Screen.PachinkoMachine_ZoomIn();
            Screen.BackgroundMusic_Dramatic();
        }

        /// <summary>
        /// Selects the ending animation. With no match and no jackpot multiplier it only zooms out.
        /// Any jackpot multiplier takes priority over a tube match and adds the paddle jackpot
        /// animation. A tube match alone shakes the screen with the normal win background.
        /// </summary>
        public Task DropFinishedAnimationAsync(DropBallDto dropBallResult)
        {
            if (!dropBallResult.LandedOnCorrespondedTube && dropBallResult.JackpotMultiplier == 0)
            {
                return Screen.ZoomOutScreen();
            }

            if (dropBallResult.JackpotMultiplier != 0)
            {
                Screen.JackpotPaddleUpper_Jackpot();

                return Task.WhenAll(Screen.ShakeScreen(),
                    Screen.JackpotWinBackgroundAnimation());
            }

            return Task.WhenAll(Screen.ShakeScreen(),
                Screen.WinBackgroundAnimation());
        }

        public void Dispose()
        {
            // A null Screen means Init never ran, so there is nothing to clear or unsubscribe.
            if (Screen == null)
            {
                return;
            }

            foreach (TubeItem tubeItem in Tubes)
            {
                // Removes the reward controls that ConfigureTubeRewardBenefit added.
                tubeItem.PotHolder.RemoveAllChildren();
            }

            // Removes every handler this controller may have added. For standard events, removing
            // a handler that was never added does nothing.
            Screen.DropButton.Clicked -= OnDropButtonClicked;
            Screen.InfoButton.Clicked -= OnInfoButtonClicked;
            Screen.CloseButton.Clicked -= OnCloseButtonClicked;
            Screen.CollectTicketsButton.Clicked -= OnCollectTicketsClicked;
            Screen.InventoryAnimationStarting -= InventorySpendTicketAnimationAsync;
            Screen.InventoryHidden -= MoveBallToButtonAnimationsAsync;
        }

        public void AnimatePin(int obstacleIndex)
        {
            Screen.AnimatePin(obstacleIndex);
        }

        public void EnableInfoButton()
        {
            Screen.InfoButton_Up();
            // Each call adds another handler, so calling this again without Dispose raises
            // InfoClicked once more per click.
            Screen.InfoButton.Clicked += OnInfoButtonClicked;
        }

        public void EnableCloseButton()
        {
            Screen.CloseButton_Up();
            Screen.CloseButton.Clicked += OnCloseButtonClicked;
        }

        public void EnableDropButton()
        {
            Screen.StartButton_Up();
            Screen.DropButton.Clicked += OnDropButtonClicked;
        }

        /// <summary>
        /// Resets only the tube the ball landed in, through its reset callback.
        /// </summary>
        public void FinishTubeAnimations(DropBallDto dropBallResult)
        {
            Tubes[dropBallResult.TubeId].Init();
        }

        /// <summary>
        /// Switches to Replay mode, resets every tube and reapplies the new configuration. The ball
        /// skins, tubes and left panel are restyled, while the geometry set in Init is kept.
        /// </summary>
        public void Replay(UltraZoneConfiguration configuration)
        {
            _configuration = configuration;
            _openingType = PachinkoOpeningType.Replay;

            foreach (TubeItem tubeItem in Tubes)
            {
                tubeItem.Init();
            }

            SetConfiguration();
        }

        /// <summary>
        /// Brings both side panels back, then restores the ball and shows it in the side tube, one
        /// after the other.
        /// </summary>
        public async Task SideReplayAnimations()
        {
            Screen.LeftSide_LeftShow();
            Screen.RightSide_RightShow();

            await Screen.RestoreBallInSideTube(_ballColor);
            await Screen.ShowActiveBallInSideTube(_ballColor);
        }

        /// <summary>
        /// Hides the ball and resets the background, music and upper paddle. It then starts the
        /// move to the drop button without awaiting it; in Replay mode that plays the redrop trail
        /// and ends by raising StartAnimationsCompleted.
        /// </summary>
        public void ReplayAnimations()
        {
            BallVisibility = false;
            Screen.Bg_Redrop();
            Screen.BackgroundMusic_Normal();
            Screen.JackpotPaddleUpper_Init();
            MoveBallToButtonAnimationsAsync();
        }
    }
}
