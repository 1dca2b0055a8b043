/*
 * Drives a quest progress indicator built from a scene resource. InitializeComponents first
 * resolves named nodes into a parent-to-child tree. The public methods then send string events
 * from States to those nodes' state machines. SetStatusState maps a quest status to bar,
 * background and badge states. SetProgress writes the amount text and the bar fill, and
 * ResetProgressAsync animates the bar before calling SetProgress again. Clicks on the progress
 * button are raised again through the Click event.
 */
using ZALVETIA.Common.UI.Model.Challenges2;
using Evtero.Components;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;
using System;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2
{
    [NotUniquePerMoment(2)]
    [SceneResource("DailyQuests/Indicators/ProgressBar.object", AsyncStates.Preferred, false)]
    public class Challenges2IndicatorProgressUiControl: UiControl
    {
        /// <summary>
        /// Node tree as resolved in InitializeComponents: badgeStates holds dailyStates;
        /// dailyStates holds backRibbon, bgProgress, barStates and ribbon; barStates holds
        /// progressbar, groupAmountStates and count; groupAmountStates holds the three amount
        /// texts.
        /// </summary>
        protected ControlNode _badgeStates;
        protected ButtonNode _progressBtn;
        protected ControlNode _dailyStates;
        protected ControlNode _backRibbon;
        protected ControlNode _bgProgress;
        protected ControlNode _barStates;
        protected ControlNode _ribbon;
        protected ProgressBarNode _progressbar;
        protected ControlNode _groupAmountStates;
        protected SpriteNode _count;
        protected BitmapTextNode _amountRequired;
        protected BitmapTextNode _amountGained;
        protected BitmapTextNode _amountPercent;

        /// <summary>
        /// Raised with no arguments each time _progressBtn reports a click.
        /// </summary>
        public event Action Click;

        public Challenges2IndicatorProgressUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // _progressBtn must already be set by InitializeComponents when this runs, or
            // subscribing throws a null reference.
            _progressBtn.Clicked += () => { Click?.Invoke(); };
        }

        private void ShowProgress()
        {
            BadgeStates_On();
        }

        private void HideProgress()
        {
            BadgeStates_Empty();
        }

        /// <summary>
        /// Only sets the badge node's Active flag and sends no state event.
        /// </summary>
        public void Unmute()
        {
            _badgeStates.Active = true;

        }

        public void Mute()
        {
            _badgeStates.Active = false;
        }

        /// <summary>
        /// isSpecial wins over isProbability. For example, (true, true) gives the Chase look,
        /// (false, true) gives Bonus, and the defaults give Daily. The same look goes to all three
        /// ribbon and background nodes, so they always match.
        /// </summary>
        public void SetIndicatorState(bool isSpecial = false, bool isProbability = false)
        {

            if (isSpecial)
            {
                BackRibbon_Chase();
                BgProgress_Chase();
                Ribbon_Chase();
            }
            else if (isProbability)
            {
                BackRibbon_Bonus();
                BgProgress_Bonus();
                Ribbon_Bonus();
            }
            else
            {
                BackRibbon_Daily();
                BgProgress_Daily();
                Ribbon_Daily();
            }
        }

        /// <summary>
        /// Uses the green bar background, unlike SetCompletedData, which pairs the completed bar
        /// with the plain one.
        /// </summary>
        public void SetStatusDone()
        {
            BarStates_ShowDone();
            DailyStates_ShowGreenBarBg();
        }

        private void SetCompletedData()
        {
            BarStates_ShowCompleted();
            DailyStates_ShowBarBg();
        }

        public void SetStatusState(QuestStatusTypes status)
        {
            // Open and Active share a branch. Every status not listed, including any enum value
            // added later, falls to default, which hides the bar and background and empties the
            // badge.
            switch (status)
            {
                case QuestStatusTypes.Open:
                case QuestStatusTypes.Active:
                    BarStates_ShowProgressionBar();
                    DailyStates_ShowBarBg();
                    ShowProgress();
                    break;
                case QuestStatusTypes.Claim:
                    BarStates_DoneToClaim();
                    DailyStates_DoneToClaimBg();
                    ShowProgress();
                    break;
                case QuestStatusTypes.Collected:
                    SetCompletedData();
                    ShowProgress();
                    break;
                default:
                    BarStates_HideBar();
                    DailyStates_HideBarBg();
                    HideProgress();
                    break;
            }
        }

        /// <summary>
        /// Two display modes. Targets with Required up to 100 show achieved and required as
        /// separate shortened texts; larger targets show only the Progress value. For example,
        /// Required 40 gives quantity mode and Required 250 gives percent mode.
        /// </summary>
        public void SetProgress(CompletionTargetModel target)
        {
            if (target.Required <= 100)
            {

                var achieved = target.Achieved.ToShortenedString();
                var required = target.Required.ToShortenedString();

                _amountGained.TextRenderer.Text = achieved;
                _amountRequired.TextRenderer.Text = required;

                GroupAmountStates_Quantity();
            }
            else
            {
                // The percent text is the raw Progress value and adds no percent sign here.
                _amountPercent.TextRenderer.Text = $"{target.Progress}";

                GroupAmountStates_Percent();
            }


            // Progress is read on a 0–100 scale and the bar takes 0–1, so Progress 45 sets the bar
            // to 0.45. This line runs in both display modes.
            _progressbar.Numeric.Value = target.Progress / 100f;
        }

        /// <summary>
        /// Exact float comparison. A bar already at exactly 0 skips the animation and also skips
        /// the SetProgress call below, so the target's text is not applied on that path.
        /// </summary>
        public async Task ResetProgressAsync(CompletionTargetModel target)
        {
            if (_progressbar.Numeric.Value == 0) return;

            // Hides the amount texts while the bar animates, so stale numbers are not shown beside
            // a moving bar.
            _groupAmountStates.Hidden = true;
            var from = _progressbar.Numeric.Value * 1000f;
            var to = _progressbar.Numeric.Value * 100f;
            var animator = new Animator(FramePulse);
            // Each value from the animator is divided by 100 before it is written to the bar,
            // matching the 0–100 scale used in SetProgress. The meaning of the other interpolation
            // arguments depends on Animator.
            await animator.LinearInterpolationAsync(from, (long)to, 0, t => _progressbar.Numeric.Value = t / 100f);
            // Runs only after the animation finishes. If the awaited call throws, SetProgress is
            // skipped and the amount group stays hidden.
            SetProgress(target);
            _groupAmountStates.Hidden = false;
        }

        /// <summary>
        /// Each helper sends one event from States to one node's state machine. The name before the
        /// underscore is the node, and the name after it is the event.
        /// </summary>
        public void BadgeStates_Empty() => _badgeStates.StateMachine.SendEvent(States.Empty);
        public void BadgeStates_On() => _badgeStates.StateMachine.SendEvent(States.On);
        public void DailyStates_ShowBarBg() => _dailyStates.StateMachine.SendEvent(States.ShowBarBg);
        public void DailyStates_DoneToClaimBg() => _dailyStates.StateMachine.SendEvent(States.DoneToClaimBg);
        public void DailyStates_ClaimBgIdle() => _dailyStates.StateMachine.SendEvent(States.ClaimBgIdle);
        public void DailyStates_ShowGreenBarBg() => _dailyStates.StateMachine.SendEvent(States.ShowGreenBarBg);
        public void DailyStates_HideBarBg() => _dailyStates.StateMachine.SendEvent(States.HideBarBg);
        public void BackRibbon_Daily() => _backRibbon.StateMachine.SendEvent(States.Daily);
        public void BackRibbon_Chase() => _backRibbon.StateMachine.SendEvent(States.Chase);
        public void BackRibbon_Prime() => _backRibbon.StateMachine.SendEvent(States.Prime);
        public void BackRibbon_Bonus() => _backRibbon.StateMachine.SendEvent(States.Bonus);
        public void BgProgress_Daily() => _bgProgress.StateMachine.SendEvent(States.Daily);
        public void BgProgress_Chase() => _bgProgress.StateMachine.SendEvent(States.Chase);
        public void BgProgress_Prime() => _bgProgress.StateMachine.SendEvent(States.Prime);
        public void BgProgress_Bonus() => _bgProgress.StateMachine.SendEvent(States.Bonus);
        public void BarStates_HideBar() => _barStates.StateMachine.SendEvent(States.HideBar);
        public void BarStates_ShowDone() => _barStates.StateMachine.SendEvent(States.ShowDone);
        public void BarStates_ShowCompleted() => _barStates.StateMachine.SendEvent(States.ShowCompleted);
        public void BarStates_ShowProgressionBar() => _barStates.StateMachine.SendEvent(States.ShowProgressionBar);
        public void BarStates_ShowClaim() => _barStates.StateMachine.SendEvent(States.ShowClaim);
        public void BarStates_DoneToClaim() => _barStates.StateMachine.SendEvent(States.DoneToClaim);
        public void GroupAmountStates_Quantity() => _groupAmountStates.StateMachine.SendEvent(States.Quantity);
        public void GroupAmountStates_Percent() => _groupAmountStates.StateMachine.SendEvent(States.Percent);
        public void Ribbon_Daily() => _ribbon.StateMachine.SendEvent(States.Daily);
        public void Ribbon_Chase() => _ribbon.StateMachine.SendEvent(States.Chase);
        public void Ribbon_Prime() => _ribbon.StateMachine.SendEvent(States.Prime);
        public void Ribbon_Bonus() => _ribbon.StateMachine.SendEvent(States.Bonus);
        public void ProgressBtn_Up() => _progressBtn.StateMachine.SendEvent(States.Up);
        public void ProgressBtn_Dis() => _progressBtn.StateMachine.SendEvent(States.Dis);

        /// <summary>
        /// The order matters. Each lookup searches inside a node resolved on an earlier line, so
        /// moving a child lookup above its parent would search a null node. The base call comes
        /// last, after every field is set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _badgeStates = _sceneObject.FindById<ControlNode>("badgeStates");
            _progressBtn = _sceneObject.FindById<ButtonNode>("progressBtn");
            _dailyStates = _badgeStates.FindById<ControlNode>("dailyStates");
            _backRibbon = _dailyStates.FindById<ControlNode>("backRibbon");
            _bgProgress = _dailyStates.FindById<ControlNode>("bgProgress");
            _barStates = _dailyStates.FindById<ControlNode>("barStates");
            _ribbon = _dailyStates.FindById<ControlNode>("ribbon");
            _progressbar = _barStates.FindById<ProgressBarNode>("progressbar");
            _groupAmountStates = _barStates.FindById<ControlNode>("groupAmountStates");
            _count = _barStates.FindById<SpriteNode>("count");
            _amountRequired = _groupAmountStates.FindById<BitmapTextNode>("amountRequired");
            _amountGained = _groupAmountStates.FindById<BitmapTextNode>("amountGained");
            _amountPercent = _groupAmountStates.FindById<BitmapTextNode>("amountPercent");

            base.InitializeComponents();
        }

    
        /// <summary>
        /// Event names sent to the scene's state machines. They must match the names defined in the
        /// scene resource exactly, or SendEvent has no matching event to act on.
        /// </summary>
        public static class States
        {
            public const string Empty = "empty";
            public const string On = "on";
            public const string ShowBarBg = "showBarBg";
            public const string DoneToClaimBg = "doneToClaimBg";
            public const string ClaimBgIdle = "claimBgIdle";
            public const string ShowGreenBarBg = "showGreenBarBg";
            public const string HideBarBg = "hideBarBg";
            public const string Daily = "daily";
            public const string Chase = "chase";
            public const string Prime = "prime";
            public const string Bonus = "bonus";
            public const string HideBar = "hideBar";
            public const string ShowDone = "showDone";
            public const string ShowCompleted = "showCompleted";
            public const string ShowProgressionBar = "showProgressionBar";
            public const string ShowClaim = "showClaim";
            public const string DoneToClaim = "doneToClaim";
            public const string Quantity = "quantity";
            public const string Percent = "percent";
            public const string Up = "up";
            public const string Dis = "dis";
        }
    }
}
