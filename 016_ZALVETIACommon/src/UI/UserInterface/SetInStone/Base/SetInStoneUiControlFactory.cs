/*
 * Configures the OctopusTreasure UI control factory for the SetInStone feature. The constructor
 * hands every dependency unchanged to the base. Only the feature name and the board-type mapping
 * are overridden, so all control-building logic is inherited.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Base;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.SetInStone.Base
{
    public class SetInStoneUiControlFactory : OctopusTreasureUiControlFactory
    {
        /// <summary>
        /// Feature name that the inherited factory reads from this override instead of its own
        /// value.
        /// </summary>
        protected override string GameCommonFeature => "SetInStone";

        /// <summary>
        /// Maps the six SetInStone board types to the consecutive ids 0 to 5, e.g. SetInStoneFourth
        /// gives 3. The expression body builds a new dictionary on every read, so changes a caller
        /// makes to the returned instance are not kept.
        /// </summary>
        protected override Dictionary<InfinityChallengeBoardType, int> _boardUiControlsId => new Dictionary<InfinityChallengeBoardType, int>
        {
            { InfinityChallengeBoardType.SetInStoneFirst, 0 },
            { InfinityChallengeBoardType.SetInStoneSecond, 1 },
            { InfinityChallengeBoardType.SetInStoneThird, 2 },
            { InfinityChallengeBoardType.SetInStoneFourth, 3 },
            { InfinityChallengeBoardType.SetInStoneFifth, 4 },
            { InfinityChallengeBoardType.SetInStoneSixth, 5 },
        };

        /// <summary>
        /// Adds no logic of its own; the arguments go to the base in the same order they arrive.
        /// </summary>
        public SetInStoneUiControlFactory(SlotsGame game,
                                          IDynamicAssetsService assetsService,
                                          IUiControlFactory controlFactory,
                                          IEventAggregator eventAggregator,
                                          Func<IUserAvatarProvider> avatarProviderFunc,
                                          Func<IChallengesImageManager> challengesImageManagerFunc,
                                          IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory,
                                          IBenefitIconsUiControlFactory benefitIconsUiControlFactory) :
            base(game,
                 assetsService,
                 controlFactory,
                 eventAggregator,
                 avatarProviderFunc,
                 challengesImageManagerFunc,
                 specialItemsBadgeFactory,
                 benefitIconsUiControlFactory)
        {
        }
    }
}
