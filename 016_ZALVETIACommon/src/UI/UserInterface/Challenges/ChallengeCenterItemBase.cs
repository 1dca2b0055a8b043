using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.Challenges;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.CoinsFormating;
using Slots.Common.Screen;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.UserInterface.LotteryTickets;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;

namespace ZALVETIA.Common.UI.UserInterface.Challenges
{
    /// <summary>
    /// One tab's content in the challenge center: a challenge's scene, sized for centring in the
    /// center's holder, the group of its missions, whose animation runs while the tab is active,
    /// and the reward row's benefit icons.
    /// </summary>
    public abstract class ChallengeCenterItemBase : UiControl
    {
        private readonly IBenefitIconsUiControlFactory _benefitIconsUiControlFactory;
        private readonly IAlbumSpecialItemBadgeFactory _specialItemsBadgeFactory;
        private IChallengesMissionsGroup _challengesMissionsGroup;
        private bool _isActive;

        protected ChallengeCenterItemBase(AbstractNode rootNode, IEventAggregator eventAggregator,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory)
            : base(rootNode)
        {
            EventAggregator = eventAggregator;
            _benefitIconsUiControlFactory = benefitIconsUiControlFactory;
            _specialItemsBadgeFactory = specialItemsBadgeFactory;
        }

        protected IEventAggregator EventAggregator { get; }

        protected IChallengesImageManager ChallengesImageManager { get; private set; }

        protected Lazy<ChallengeChestTooltip> ChestTooltip { get; private set; }

        protected ChallengeType ChallengeType { get; private set; }

        protected ChallengeInfo ChallengeInfo { get; private set; }

        protected IChallengesCoinsFormatStrategyFactory CoinsFormatStrategyFactory { get; private set; }

        protected List<ChallengeMission> Missions { get; private set; }

        /// <summary>
        /// The chest the challenge rewards; null where it rewards none.
        /// </summary>
        protected ChestInfo ChestInfo { get; private set; }

        public abstract AbstractNode Scene { get; }

        public abstract Size SceneSize { get; }

        /// <summary>
        /// The item's missions group, made on first use.
        /// </summary>
        public IChallengesMissionsGroup ChallengesMissionsGroup => _challengesMissionsGroup ??= GetChallengesMissionsGroup();

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                ChallengesMissionsGroup.RunMissionAnimation(value);
            }
        }

        public abstract IChallengesMissionsGroup GetChallengesMissionsGroup();

        public virtual void PostInitialize(IChallengesImageManager challengesImageManager,
            Lazy<ChallengeChestTooltip> tooltip, IUserCenterTicketsDataProvider ticketsDataProvider)
        {
            ChallengesImageManager = challengesImageManager;
            ChestTooltip = tooltip;
        }

        /// <summary>
        /// Shows the challenge of the tab's type; a null challenge info is a type with no challenge
        /// now.
        /// </summary>
        public virtual Task InitializeAsync(ChallengeType challengeType, ChallengeInfo challengeInfo,
            IChallengesCoinsFormatStrategyFactory coinsFormatStrategyFactory, List<ChallengeMission> missions, ChestInfo chestInfo)
        {
            ChallengeType = challengeType;
            ChallengeInfo = challengeInfo;
            CoinsFormatStrategyFactory = coinsFormatStrategyFactory;
            Missions = missions;
            ChestInfo = chestInfo;
            return ShowChallengeAsync();
        }

        protected abstract Task ShowChallengeAsync();

        /// <summary>
        /// The benefit's icon of the given type and value, laid into the holder.
        /// </summary>
        protected async Task AddBenefitIconAsync(ContainerNode holder, BenefitIconType type, int value)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(type, value, BenefitIconUiControlSize.Default);
            if (icon != null)
            {
                holder.AddChild(icon);
            }
        }

        /// <summary>
        /// The special item's badge, laid into the holder.
        /// </summary>
        protected async Task AddSpecialItemIconAsync(ContainerNode holder)
        {
            var badge = await _specialItemsBadgeFactory.GetSpecialItem();
            if (badge != null)
            {
                holder.AddChild(badge);
            }
        }
    }
}
