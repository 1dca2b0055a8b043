/*
 * Supplies the OctopusTreasure board game's popups by extending the shared Lornetra board-game
 * factory. It sets the feature name and maps each of the seven OctopusTreasure board types to a
 * zero-based control index. The mission popup is built through the injected control factory with
 * the feature name as argument. The skip card purchase popup first waits for shared dynamic assets
 * to preload, then is created and given those assets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.SkipCardPurchasePopup;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.DynamicAssets;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Base
{
	public class OctopusTreasureUiControlFactory : LornetraBoardGameUiControlFactory
	{
		protected override string GameCommonFeature => "OctopusTreasure";
		/// <summary>
		/// A new dictionary is built on every read. Indices follow board order from 0 to 6, so
		/// OctopusTreasureThird maps to 2.
		/// </summary>
		protected override Dictionary<InfinityChallengeBoardType, int> _boardUiControlsId => new Dictionary<InfinityChallengeBoardType, int>()
		{
			[InfinityChallengeBoardType.OctopusTreasureFirst] = 0,
			[InfinityChallengeBoardType.OctopusTreasureSecond] = 1,
			[InfinityChallengeBoardType.OctopusTreasureThird] = 2,
			[InfinityChallengeBoardType.OctopusTreasureFourth] = 3,
			[InfinityChallengeBoardType.OctopusTreasureFifth] = 4,
			[InfinityChallengeBoardType.OctopusTreasureSixth] = 5,
			[InfinityChallengeBoardType.OctopusTreasureSeventh] = 6
		};

		/// <summary>
		/// Every dependency is passed straight to the base constructor, and this class stores none
		/// of them itself.
		/// </summary>
		public OctopusTreasureUiControlFactory(SlotsGame game, IDynamicAssetsService assetsService, IUiControlFactory controlFactory, IEventAggregator eventAggregator, Func<IUserAvatarProvider> avatarProviderFunc, Func<IChallengesImageManager> challengesImageManagerFunc, IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory, IBenefitIconsUiControlFactory benefitIconsUiControlFactory) : base(game, assetsService, controlFactory, eventAggregator, avatarProviderFunc, challengesImageManagerFunc, specialItemsBadgeFactory, benefitIconsUiControlFactory)
		{
		}

		public override async Task<IInfinityChallengeMissionPopup> InfinityChallengeMissionPopupAsync()
		{
			// The awaited popup is returned as the mission popup interface.
			return await ControlFactory.CreateAndInitializeAsync<OctopusTreasureChallengeMissionPopup>(GameCommonFeature);
		}

		public override async Task<ISkipCardPurchasePopup> SkipCardPurchasePopupAsync()
		{
			// A fresh asset holder is made on each call, so repeated calls preload again.
			InfinityCommonDynamicAssetsBase assets = new InfinityCommonDynamicAssetsBase(_game, _assetsService);
			// Preloading is awaited before the popup exists, so the popup never receives assets
			// that are still loading.
			await assets.PreloadAsync(_remoteAssetsId);

			// Unlike the mission popup, this call passes no feature name.
			var popup = await ControlFactory.CreateAndInitializeAsync<SkipCardPurchasePopup>();
			// The assets are handed over only after the popup has been created and initialized.
			popup.InitializeDynamicAssets(assets);

			return popup;
		}
	}
}
