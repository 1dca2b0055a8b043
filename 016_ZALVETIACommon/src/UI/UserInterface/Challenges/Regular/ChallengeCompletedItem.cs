/*
 * Shows one completed challenge as a scene-backed card: it finds its child nodes by id, switches
 * their state machines to match the challenge type, and fills a horizontal benefits row with
 * reward controls. InitializeAsync stores the chest info before handing off to the base class.
 * InitializeChallengeInfo cancels any badge image loads still running and then appends the chest,
 * crown, tickets, badge and coins controls in a fixed order, with plus signs between them. Last,
 * it shows or hides the completion time. The details buttons switch the ChallengeEnd control
 * between its timer view and its details view.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.Challenges;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
using ZALVETIA.Common.UserInterface;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.UserInterface.LotteryTickets;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.API.Model.Challenges;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.CoinsFormating;
using Slots.Common.Scene.Resources;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.Bar.Benefit;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Regular
{
    /// <summary>
    /// Binds the card to a vertical scene object and marks it not unique per moment with the
    /// argument 32. Every visual change goes through SendEvent calls on named child controls rather
    /// than through direct property changes.
    /// </summary>
    [SceneResource("Challenges/ChallengesCenter/sceneChallengeEnd.object", SceneAspect.Vertical)]
    [NotUniquePerMoment(32)]
    public class ChallengeCompletedItem : ChallengeCompletedItemBase
    {
        /// <summary>
        /// These constants hold the same values as the event strings sent further down. The send
        /// methods pass their own literal strings, so editing a constant here does not change any
        /// event that is sent.
        /// </summary>
        public static class States
        {
            public const string CompleteTimer = "complete_timer";
            public const string CompleteTimerDetails = "complete_timer_details";
            public const string NotAvailable = "not_available";
            public const string Daily = "daily";
            public const string Explorer = "explorer";
            public const string Power = "power";
            public const string Master = "master";
            public const string Up = "up";
            public const string Default = "default";
            public const string Hide = "hide";
        }

        /// <summary>
        /// The timer text the base class writes to is the Timer node inside TimerContainer, not the
        /// Timer node directly under _timer.
        /// </summary>
        protected override BitmapTextNode Timer => _timerContainerTimer;
        public override AbstractNode Scene => this;
        /// <summary>
        /// The size is read from the scene object's bounding rectangle each time the property is
        /// used, so it follows any layout change.
        /// </summary>
        public override Size SceneSize => _sceneObject.BoundingRect.Size();

        private readonly IUiControlFactory _uiControlFactory;
        private readonly IUserCenterTicketsDataProvider _ticketsDataProvider;
        /// <summary>
        /// Set by InitializeAsync. When it is null, SetCollectiblesValueAsync adds no chest and no
        /// plus sign.
        /// </summary>
        private ChestInfo _chestInfo;
        /// <summary>
        /// Replaced on every InitializeChallengeInfo call. Cancelling it stops badge image loads
        /// that were started for the earlier challenge data.
        /// </summary>
        private CancellationTokenSource _tokenSourceLoadImage = new CancellationTokenSource();

        public ChallengeCompletedItem(AbstractNode rootNode, IEventAggregator eventAggregator,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory, IUiControlFactory uiControlFactory,
            IUserCenterTicketsDataProvider ticketsDataProvider) :
            base(rootNode, eventAggregator, benefitIconsUiControlFactory, specialItemsBadgeFactory)
        {
            _uiControlFactory = uiControlFactory;
            _ticketsDataProvider = ticketsDataProvider;
        }

        public override Task InitializeAsync(ChallengeType challengeType, ChallengeInfo challengeInfo,
            IChallengesCoinsFormatStrategyFactory coinsFormatStrategyFactory,
            List<ChallengeMission> missions, ChestInfo chestInfo)
        {
            // Stored before delegating, so the chest data is already in place if the base call
            // goes on to build the benefits row.
            _chestInfo = chestInfo;
            return base.InitializeAsync(challengeType, challengeInfo, coinsFormatStrategyFactory, missions, chestInfo);
        }

        protected override void OnInitialize()
        {           
            _detailsBtn.Clicked += ShowDetails;
            _detailsBackBtn.Clicked += HideDetails;
        }

        public override IChallengesMissionsGroup GetChallengesMissionsGroup()
        {
            // Each call builds a new group, placed in the mission placeholder found in
            // InitializeComponents.
            return new ChallengesMissionsGroup(EventAggregator, ChallengesImageManager, _missionPlaceholder, Game);
        }

        protected void ShowDetails()
        {
            ChallengeEnd_CompleteTimerDetails();
        }

        protected void HideDetails()
        {
            ChallengeEnd_CompleteTimer();
        }

        /// <summary>
        /// The default look is the collapsed timer view, the same one the details back button
        /// returns to.
        /// </summary>
        protected override void SetDefaultState()
        {
            HideDetails();
        }

        /// <summary>
        /// The not-available events are sent first. SetState still runs afterwards, so the type
        /// icon and the completion text keep following Type.
        /// </summary>
        protected override void SetNoChallengeState()
        {
            ChallengeEnd_NotAvailable();
            TypePopup_NotAvailable();
            SetState();
        }

        /// <summary>
        /// PowerPlayer maps to the "master" events and Whale maps to the "power" events. Any other
        /// type sends no event, but the completion text is still formatted below.
        /// </summary>
        protected override void SetState()
        {
            switch (Type)
            {
                case ChallengeType.Daily:
                    ChallengeEnd_Daily();
                    ChallengeTypeIcon_Daily();
                    break;
                case ChallengeType.Explorer:
                    ChallengeEnd_Explorer();
                    ChallengeTypeIcon_Explorer();
                    break;
                case ChallengeType.PowerPlayer:
                    ChallengeEnd_Master();
                    ChallengeTypeIcon_Master();
                    break;
                case ChallengeType.Whale:
                    ChallengeEnd_Power();
                    ChallengeTypeIcon_Power();
                    break;
            }
            // The current text is used as the format string, and its {0} becomes the upper-case
            // type name; for example, Daily becomes "DAILY". The result replaces the text, so a
            // later call finds no placeholder and leaves the text unchanged.
            _textComplete.TextRenderer.Text = string.Format(_textComplete.TextRenderer.Text, Type.ToString().ToUpper());
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and any exception thrown after the first
        /// await is not seen by the caller.
        /// </summary>
        protected override async void InitializeChallengeInfo()
        {
            // Cancel the old source before replacing it; otherwise a slow badge load from earlier
            // data could still finish into the new row.
            _tokenSourceLoadImage.Cancel();
            _tokenSourceLoadImage = new CancellationTokenSource();
            // The model may be null, which SetTicketsValueAsync treats as "no tickets reward".
            var ticketModel = _ticketsDataProvider.GetTicketModelByChallengeType(ChallengeInfo.Type);
            
            // The order of these awaits is the order the controls are appended to the benefits
            // holder, so it is the on-screen order: chest, crown, tickets, then badge and coins.
            // The chest, crown and ticket steps each add a plus after their own control, so the
            // badge and coins group has to come after all of them for the plus signs to sit
            // between entries.
            await SetCollectiblesValueAsync();
            await SetBarRewardAsync(ChallengeInfo.Reward.BarReward);
            await SetTicketsValueAsync(ticketModel);
            await SetFormulaAsync();
            // CompletedTime is taken as seconds. For example, 3725 becomes a TimeSpan of 1 h 2 min
            // 5 s, which GetTimeText renders with ":" as the separator. Zero or a negative value
            // hides the time control instead.
            if (ChallengeInfo.CompletedTime > 0)
            {
                _completeChallengeTimeTxt.TextRenderer.Text =
                    ChallengesHelper.GetTimeText(TimeSpan.FromSeconds(ChallengeInfo.CompletedTime), ":");
            }
            else
            {
                CompleteChallengeTime_Hide();
            }
        }

        private async Task SetFormulaAsync()
        {
            // The badge control is always created. Only the image load is skipped when there is no
            // medium badge URL, so the coins control always follows a badge slot.
            var badgeReward = await _uiControlFactory.CreateAndInitializeAsync<BadgeRewardUiControl>(_benefitsHolder);
            if (!string.IsNullOrEmpty(ChallengeInfo.Reward.BadgeUrlMedium))
            {
                // Not awaited: the image fills in later, and the shared token lets a new
                // InitializeChallengeInfo call or Dispose cancel it.
                LoadImageHelper.LoadImageAsync(badgeReward.Badge, ChallengesImageManager.GetFullImagePath(ChallengeInfo.Reward.BadgeUrlMedium), token: _tokenSourceLoadImage.Token);
            }
            var coinsReward = await _uiControlFactory.CreateAndInitializeAsync<CoinsRewardUiControl>(_benefitsHolder, "CoinsBalans");
            // The coins entry is the last one in the row, so it carries its own "+ " prefix
            // instead of having a plus control after it.
            coinsReward.CoinsNumber.TextRenderer.Text = "+ " + ChallengesHelper.GetRewardText(CoinsFormatStrategyFactory, ChallengeInfo.Reward.Coins, ChallengeInfo.Reward.LegacyPoint, true);
        }

        private async Task SetTicketsValueAsync(UserCenterTicketModel ticketModel)
        {
            // A null model leaves the row untouched, with no tickets control and no plus sign.
            if (ticketModel == null)
            {
                return;
            }

            var ticketsReward = await _uiControlFactory.CreateAndInitializeAsync<TicketsRewardUiControl>(_benefitsHolder);
            ticketsReward.SetTicketValue(ticketModel);
            
            await AddPlusAsync();
            // The ticket package type id, cast to int, is the id passed for the tickets benefit
            // icon.
            await AddBenefitIconAsync(ticketsReward.Tickets, BenefitIconType.Tickets, (int)ticketModel.PackageTypeId);
        }

        private async Task SetCollectiblesValueAsync()
        {
            // Without chest info the row gets no chest control and no plus sign.
            if (_chestInfo == null)
            {
                return;
            }

            var chestReward = await _uiControlFactory.CreateAndInitializeAsync<ChestRewardUiControl>(_benefitsHolder);
            chestReward.SetRarityStates(_chestInfo.Rareness);

            await AddPlusAsync();
            await AddBenefitIconAsync(chestReward.Chest, BenefitIconType.Chest, _chestInfo.TypeId);
            // The special item indicator is added only when the chest holds at least one ace card.
            if (_chestInfo.AceCardCount > 0)
            {
                await AddSpecialItemIconAsync(chestReward.SpecialItemIndicator);
            }
        }

        private async Task AddPlusAsync()
        {
            // Each plus is a separate control appended at the current end of the benefits holder,
            // so where it appears depends on when this is awaited.
            var plusForms = await _uiControlFactory.CreateAndInitializeAsync<PlusRewardUiControl>(_benefitsHolder);
            plusForms.PlusStates_ChallengeEnd();
        }
        
        private async Task SetBarRewardAsync(BarBenefitStatus barReward)
        {
            // A null reward or an amount of exactly zero skips the crown. Any other amount,
            // negative included, is shown.
            if (barReward == null || barReward.Amount == 0)
            {
                return;
            }

            var crownReward = await _uiControlFactory.CreateAndInitializeAsync<CrownRewardUiControl>(_benefitsHolder);
            crownReward.SetCrownAmount(barReward.Amount);
            
            await AddPlusAsync();
            // The bar benefit icon is always requested with id 0.
            await AddBenefitIconAsync(crownReward.CrownItemHolder, BenefitIconType.Bar, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Pending badge loads are cancelled only on an explicit dispose, not on the
                // finalizer path.
                _tokenSourceLoadImage.Cancel();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The ChallengeEnd events switch the whole card between its timer, details, not-available
        /// and per-type looks.
        /// </summary>
        public void ChallengeEnd_CompleteTimer()
        {
            _challengeEnd.StateMachine.SendEvent("complete_timer");
        }

        public void ChallengeEnd_CompleteTimerDetails()
        {
            _challengeEnd.StateMachine.SendEvent("complete_timer_details");
        }
        
        public void ChallengeEnd_NotAvailable()
        {
            _challengeEnd.StateMachine.SendEvent("not_available");
        }

        public void ChallengeEnd_Daily()
        {
            _challengeEnd.StateMachine.SendEvent("daily");
        }

        public void ChallengeEnd_Explorer()
        {
            _challengeEnd.StateMachine.SendEvent("explorer");
        }

        public void ChallengeEnd_Power()
        {
            _challengeEnd.StateMachine.SendEvent("power");
        }

        public void ChallengeEnd_Master()
        {
            _challengeEnd.StateMachine.SendEvent("master");
        }

        /// <summary>
        /// The TypePopup control lives inside ChallengeEnd and is driven separately from it.
        /// </summary>
        public void TypePopup_CompleteTimer()
        {
            _typePopup.StateMachine.SendEvent("complete_timer");
        }

        public void TypePopup_CompleteTimerDetails()
        {
            _typePopup.StateMachine.SendEvent("complete_timer_details");
        }

        public void TypePopup_NotAvailable()
        {
            _typePopup.StateMachine.SendEvent("not_available");
        }

        public void DetailsBtn_Up()
        {
            _detailsBtn.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// Shows the completion time control again after CompleteChallengeTime_Hide has hidden it.
        /// </summary>
        public void CompleteChallengeTime_Default()
        {
            _completeChallengeTime.StateMachine.SendEvent("default");
        }

        public void CompleteChallengeTime_Hide()
        {
            _completeChallengeTime.StateMachine.SendEvent("hide");
        }

        public void DetailsBackBtn_Up()
        {
            _detailsBackBtn.StateMachine.SendEvent("up");
        }

        public void ChallengeTypeIcon_Daily()
        {
            _challengeTypeIcon.StateMachine.SendEvent("daily");
        }

        public void ChallengeTypeIcon_Explorer()
        {
            _challengeTypeIcon.StateMachine.SendEvent("explorer");
        }

        public void ChallengeTypeIcon_Power()
        {
            _challengeTypeIcon.StateMachine.SendEvent("power");
        }

        public void ChallengeTypeIcon_Master()
        {
            _challengeTypeIcon.StateMachine.SendEvent("master");
        }

        /// <summary>
        /// The order of lookups matters: each child is searched inside a parent found on an earlier
        /// line, and three different nodes share the id "Timer" under different parents.
        /// base.InitializeComponents runs last, so every field is already set before the base class
        /// uses it.
        /// </summary>
        protected override void InitializeComponents()
        {
            _challengeEnd = _sceneObject.FindById<ControlNode>("ChallengeEnd");
            _typePopup = _challengeEnd.FindById<ControlNode>("TypePopup");
            _completeTimerStates = _challengeEnd.FindById<ContainerNode>("completeTimerStates");
            _textComplete = _challengeEnd.FindById<BitmapTextNode>("TextComplete");
            _challengeTypeIcon = _challengeEnd.FindById<ControlNode>("ChallengeTypeIcon");
            _circleMask = _completeTimerStates.FindById<MaskTextureNode>("CircleMask");
            _circleBg = _completeTimerStates.FindById<SpriteNode>("CircleBg");
            _text = _completeTimerStates.FindById<BitmapTextNode>("Text");
            _timer = _completeTimerStates.FindById<RenderStatesNode>("Timer");
            _detailsBtn = _completeTimerStates.FindById<ButtonNode>("DetailsBtn");
            _topStringContainer = _completeTimerStates.FindById<ContainerNode>("topStringContainer");
            _completeChallengeTime = _completeTimerStates.FindById<ControlNode>("CompleteChallengeTime");
            _circleShadow = _completeTimerStates.FindById<SpriteNode>("CircleShadow");
            _missionPlaceholder = _completeTimerStates.FindById<ContainerNode>("MissionPlaceholder");
            _detailsBackBtn = _completeTimerStates.FindById<ButtonNode>("DetailsBackBtn");
            _textNotAvailable = _completeTimerStates.FindById<BitmapTextNode>("TextNotAvailable");
            _timerContainer = _timer.FindById<RenderTargetNode>("TimerContainer");
            _timerTimer = _timer.FindById<BitmapTextNode>("Timer");
            _benefitsHolder = _topStringContainer.FindById<LinearLayoutGroupNode>("benefitsHolder");
            _completeChallengeTimeTxt = _completeChallengeTime.FindById<BitmapTextNode>("CompleteChallengeTimeTxt");
            _timerContainerTimer = _timerContainer.FindById<BitmapTextNode>("Timer");

            base.InitializeComponents();
        }
        
        /// <summary>
        /// These fields stay null until InitializeComponents has run, so no state method or reward
        /// step works before it.
        /// </summary>
        protected ControlNode _challengeEnd;
        protected ControlNode _typePopup;
        protected ContainerNode _completeTimerStates;
        protected BitmapTextNode _textComplete;
        protected ControlNode _challengeTypeIcon;
        protected MaskTextureNode _circleMask;
        protected SpriteNode _circleBg;
        protected BitmapTextNode _text;
        protected RenderStatesNode _timer;
        protected ButtonNode _detailsBtn;
        protected ContainerNode _topStringContainer;
        protected ControlNode _completeChallengeTime;
        protected SpriteNode _circleShadow;
        protected ContainerNode _missionPlaceholder;
        protected ButtonNode _detailsBackBtn;
        protected BitmapTextNode _textNotAvailable;
        protected RenderTargetNode _timerContainer;
        protected BitmapTextNode _timerTimer;
        protected LinearLayoutGroupNode _benefitsHolder;
        protected BitmapTextNode _completeChallengeTimeTxt;
        protected BitmapTextNode _timerContainerTimer;
    }
}
