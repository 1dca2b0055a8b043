/*
 * Builds one challenge card for the challenge center from a scene resource, then fills its
 * benefits row with reward controls for that challenge. InitializeComponents binds named nodes
 * found under "CenterItem". PostInitialize stores the tickets provider, which
 * InitializeChallengeInfoAsync then uses to format the mission count and create chest, tickets,
 * crown, badge and coins controls, in that order, inside _benefitsHolder. Chest clicks open the
 * shared chest tooltip, and the state-machine calls switch the card's look using lowercase state
 * names that match States.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.Bar.Benefit;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.UserInterface.LotteryTickets;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
using Slots.Common;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Evtero.Fsm;
using Evtero.Scene;
using Slots.Common.Scene.Resources;
using Evtero.Scene.V2;
using Nito.AsyncEx;
using Slots.Common.Screen;
using Evtero.Ext;
using Evtero;
using Size = Evtero.Size;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Regular
{
    [SceneResource("Challenges/ChallengesCenter/sceneCenter.object")]
    [NotUniquePerMoment(4)]
    public class ChallengeCenterItem : ChallengeCenterActiveItemBase
    {
        #region Fields

        private readonly IUiControlFactory _uiControlFactory;
        /// <summary>
        /// Not readonly because it is set in PostInitialize, not the constructor; it stays null
        /// until then, and InitializeChallengeInfoAsync dereferences it, so PostInitialize must run
        /// first.
        /// </summary>
        private IUserCenterTicketsDataProvider _ticketsDataProvider;

        protected ControlNode _centerItem;
        protected SpriteNode _movieClip315;
        protected ControlNode _placeholder;
        protected ProgressBarNode _challengeProgress;
        protected ControlNode _textIndicator;
        protected ControlNode _topStringContainer;
        protected MultilineBitmapTextNode _missionsNumber;
        protected BitmapTextNode _timer;
        protected BitmapTextNode _progressIndicator;

        /// <summary>
        /// Reward controls are created only during InitializeChallengeInfoAsync; _chestReward stays
        /// null when there is no ChestInfo, which is why SpecialItemTooltipHolder uses a
        /// null-conditional.
        /// </summary>
        private ChestRewardUiControl _chestReward;
        private CoinsRewardUiControl _coinsReward;
        private BadgeRewardUiControl _badgeReward;

        protected LinearLayoutGroupNode _benefitsHolder;

        #endregion

        public ChallengeCenterItem(AbstractNode rootNode, IEventAggregator eventAggregator,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory, IUiControlFactory uiControlFactory)
            : base(rootNode, eventAggregator, benefitIconsUiControlFactory, specialItemsBadgeFactory)
        {
            _uiControlFactory = uiControlFactory;
        }

        public override void PostInitialize(IChallengesImageManager challengesImageManager,
            Lazy<ChallengeChestTooltip> tooltip, IUserCenterTicketsDataProvider ticketsDataProvider)
        {
            base.PostInitialize(challengesImageManager, tooltip, ticketsDataProvider);
            _ticketsDataProvider = ticketsDataProvider;
        }

        public override AbstractNode Scene => Root;

        /// <summary>
        /// Valid only after SetFormulaAsync has created _badgeReward.
        /// </summary>
        public override ContainerNode Badge => _badgeReward.Badge;

        public override ProgressBarNode ChallengeProgress => _challengeProgress;

        public override ContainerNode Placeholder => _placeholder;

        public override BitmapTextNode ProgressIndicator => _progressIndicator;

        public override BitmapTextNode Timer => _timer;
        public ContainerNode SpecialItemTooltipHolder => _chestReward?.PegasusIconTooltip;

        /// <summary>
        /// Size of the scene object's bounding rectangle.
        /// </summary>
        public override Size SceneSize => _sceneObject.BoundingRect.Size();

        protected override void OnInitialize()
        {
        }

        /// <summary>
        /// Subscribed in SetCollectiblesValueAsync; it anchors the tooltip to the chest placeholder
        /// and does nothing while ChestInfo is null.
        /// </summary>
        private void ChestBtnOnClicked()
        {
            if (ChestInfo != null)
            {
                ChestTooltip.Value.Show(_chestReward.ChestPlaceholder, _chestReward.ChestPlaceholder, ChestInfo);
            }
        }

        public override void PromoIndicatorActivate()
        { }

        public override IChallengesMissionsGroup GetChallengesMissionsGroup()
        {
            return new ChallengesMissionsGroup(EventAggregator, ChallengesImageManager, Placeholder, Game);
        }

        protected override void SetChallengeTypeState()
        {
            // The challenge type's enum name, lowercased, is the state event, so a type named
            // Daily posts "daily", matching States.Daily.
            _centerItem.PostStateMachineEvent(ChallengeInfo.Type.ToString().ToLower());
        }

        protected override async Task InitializeChallengeInfoAsync()
        {
            await base.InitializeChallengeInfoAsync();

            // The node's current text is the format template and is overwritten with the result,
            // so a second call would format the already formatted text instead of the original
            // template.
            _missionsNumber.TextRenderer.Text =
                string.Format(_missionsNumber.TextRenderer.Text, ChallengeInfo.MissionsToComplete);

            // May be null for challenge types without tickets; SetTicketsValueAsync then adds
            // nothing.
            var ticketModel = _ticketsDataProvider.GetTicketModelByChallengeType(ChallengeType);

            // Each step is awaited in turn, so controls enter the benefits holder in a fixed
            // order: chest, tickets, crown, then badge and coins.
            await SetCollectiblesValueAsync();
            await SetTicketsValueAsync(ticketModel);
            await SetBarRewardAsync(ChallengeInfo.Reward.BarReward);
            await SetFormulaAsync();
        }

        private async Task SetFormulaAsync()
        {
            _badgeReward =
                    await _uiControlFactory.CreateAndInitializeAsync<BadgeRewardUiControl>(_benefitsHolder);
            SetBadgeImage();

            // The second argument is passed to the factory along with the holder; the created
            // control's CoinsNumber node is written on the next line.
            _coinsReward =
                await _uiControlFactory.CreateAndInitializeAsync<CoinsRewardUiControl>(_benefitsHolder, "CoinsNumber");
            // The formatted coin reward is shown with a "+ " prefix, using the legacy point value
            // as well.
            _coinsReward.CoinsNumber.TextRenderer.Text = "+ " + ChallengesHelper.GetRewardText(CoinsFormatStrategyFactory,
                                                ChallengeInfo.Reward.Coins, ChallengeInfo.Reward.LegacyPoint, true);
        }

        private async Task SetCollectiblesValueAsync()
        {
            if (ChestInfo == null)
            {
                return;
            }
            _chestReward =
                     await _uiControlFactory.CreateAndInitializeAsync<ChestRewardUiControl>(_benefitsHolder);

            // Each optional reward adds its own plus control right after itself, so the plus sits
            // between it and whatever is added next; badge and coins add none.
            await AddPlusAsync();
            _chestReward.SetRarityStates(ChestInfo.Rareness);
            _chestReward.ChestBtnClicked += ChestBtnOnClicked;

            await AddBenefitIconAsync(_chestReward.Chest, BenefitIconType.Chest, ChestInfo.TypeId);

            // The special item icon appears only for chests that hold ace cards and whose TypeId
            // is not 71; for example, AceCardCount 2 with TypeId 71 shows no icon.
            if (ChestInfo.AceCardCount > 0 && ChestInfo.TypeId != 71)
            {
                await AddSpecialItemIconAsync(_chestReward.SpecialItemIndicator);
            }
        }

        private Task AddPlusAsync()
        {
            return _uiControlFactory.CreateAndInitializeAsync<PlusRewardUiControl>(_benefitsHolder);
        }

        private async Task SetTicketsValueAsync(UserCenterTicketModel ticketModel)
        {
            // No ticket model means no tickets control and no plus.
            if (ticketModel == null)
            {
                return;
            }
            var ticketsReward =
                await _uiControlFactory.CreateAndInitializeAsync<TicketsRewardUiControl>(_benefitsHolder);
            ticketsReward.SetTicketValue(ticketModel);
            await AddPlusAsync();

            // The package type is cast to int to serve as the icon's id.
            await AddBenefitIconAsync(ticketsReward.Tickets, BenefitIconType.Tickets, (int)ticketModel.PackageTypeId);
        }

        private async Task SetBarRewardAsync(BarBenefitStatus barReward)
        {
            // A missing bar reward or a zero amount adds no crown.
            if (barReward == null || barReward.Amount == 0)
            {
                return;
            }

            // A completed round shows a crown only if the next milestone multiplier is greater
            // than zero: RoundComplete with multiplier 0 is skipped, while multiplier 2 shows the
            // crown locked at 2.
            if (barReward.RoundComplete && !(barReward.NextMilestoneMultiplier > 0))
            {
                return;
            }

            var crownReward =
                    await _uiControlFactory.CreateAndInitializeAsync<CrownRewardUiControl>(_benefitsHolder);
            crownReward.SetCrownAmount(barReward.Amount);
            if (barReward.RoundComplete)
            {
                crownReward.LockForNextMilestone(barReward.NextMilestoneMultiplier);
            }

            await AddPlusAsync();

            // The bar icon is added with id 0.
            await AddBenefitIconAsync(crownReward.CrownItemHolder, BenefitIconType.Bar, 0);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the chest's tooltip holder only when a chest control exists, before the
            // base dispose runs.
            SpecialItemTooltipHolder?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// These CenterItem_ methods send the same literals as States straight to the state
        /// machine, whereas SetChallengeTypeState goes through PostStateMachineEvent.
        /// </summary>
        public void CenterItem_Daily()
        {
            _centerItem.StateMachine.SendEvent("daily");
        }

        public void CenterItem_Explorer()
        {
            _centerItem.StateMachine.SendEvent("explorer");
        }

        public void CenterItem_Power()
        {
            _centerItem.StateMachine.SendEvent("power");
        }

        public void CenterItem_Master()
        {
            _centerItem.StateMachine.SendEvent("master");
        }

        public void CenterItem_Bubbles()
        {
            _centerItem.StateMachine.SendEvent("bubbles");
        }
        #region Components Initializations

        protected override void InitializeComponents()
        {
            // Text nodes are looked up under TextIndicator and benefitsHolder under
            // topStringContainer; the base call comes last, so the overridden properties already
            // return bound nodes when the base runs.
            _centerItem = _sceneObject.FindById<ControlNode>("CenterItem");
            _movieClip315 = _centerItem.FindById<SpriteNode>("MovieClip315");
            _placeholder = _centerItem.FindById<ControlNode>("Placeholder");
            _challengeProgress = _centerItem.FindById<ProgressBarNode>("ChallengeProgress");
            _textIndicator = _centerItem.FindById<ControlNode>("TextIndicator");
            _topStringContainer = _centerItem.FindById<ControlNode>("topStringContainer");
            _missionsNumber = _textIndicator.FindById<MultilineBitmapTextNode>("MissionsNumber");
            _timer = _textIndicator.FindById<BitmapTextNode>("Timer");
            _progressIndicator = _textIndicator.FindById<BitmapTextNode>("ProgressIndicator");
            _benefitsHolder = _topStringContainer.FindById<LinearLayoutGroupNode>("benefitsHolder");
            base.InitializeComponents();
        }

        #endregion

        /// <summary>
        /// These names match the literals sent by the CenterItem_ methods and the lowercased
        /// challenge type names.
        /// </summary>
        public static class States
        {
            public const string Daily = "daily";
            public const string Explorer = "explorer";
            public const string Power = "power";
            public const string Master = "master";
            public const string Bubbles = "bubbles";
        }
    }
}
