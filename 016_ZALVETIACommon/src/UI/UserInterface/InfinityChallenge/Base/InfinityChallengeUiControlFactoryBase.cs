/*
 * Base factory for infinity challenge controls, with InfinityCommon as the common feature name.
 * Derived factories supply the location item and the board panel screen. This class builds board
 * spot items, wheels and the welcome board popup through the shared control factory. Spot items
 * and the welcome popup first preload their own dynamic assets with the remote assets id, then
 * create the control and hand it those assets. Wheels are picked by segment count, with no
 * preload.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board.SpotItem;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel.UiControl;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.WelcomeBoard;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map.Location;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base
{
    public abstract class InfinityChallengeUiControlFactoryBase : BoardChallengeGameUiControlFactoryBase,
        IInfinityChallengeUiControlFactory
    {
        /// <summary>
        /// Feature name passed to CreateAndInitializeAsync for spot items and the welcome popup.
        /// Wheels are created without it.
        /// </summary>
        protected override string GameCommonFeature => "InfinityCommon";

        protected InfinityChallengeUiControlFactoryBase(
            SlotsGame game,
            IDynamicAssetsService assetsService,
            IUiControlFactory controlFactory,
            IEventAggregator eventAggregator,
            Func<IUserAvatarProvider> avatarProviderFunc,
            Func<IChallengesImageManager> challengesImageManagerFunc,
            IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory) : base(
            game,
            assetsService,
            controlFactory,
            eventAggregator,
            avatarProviderFunc,
            challengesImageManagerFunc,
            specialItemsBadgeFactory)
        {
        }

        public abstract Task<ILocationUiControl> InfinityLocationItemAsync();

        public abstract Task<IInfinityChallengeBoardPanelScreen> InfinityChallengeBoardPanelScreenAsync();

        /// <summary>
        /// Assets are preloaded before the switch, so an unmapped option still runs the preload and
        /// then returns null.
        /// </summary>
        public async Task<IBoardGameSpotItem> InfinityChallengeBoardSpotItemAsync(InfinityChallengeSpinOption spinOption)
        {
            var assets = new SpotItemDynamicAssets(_game, _assetsService);
            await assets.PreloadAsync(_remoteAssetsId);

            IInfinityChallengeBoardSpotItem spotItem;

            // Each spin option maps to one control type. All ticket sizes share one control, and
            // chests share theirs with collectibles; for example, both ChestGold and Collectible5
            // yield SpotCollectibleBenefitUiControl.
            switch (spinOption)
            {
                case InfinityChallengeSpinOption.Mission:
                    spotItem = await ControlFactory.CreateAndInitializeAsync<SpotMissionUiControl>(GameCommonFeature);
                    break;
                case InfinityChallengeSpinOption.Reward:
                    spotItem = await ControlFactory.CreateAndInitializeAsync<SpotRewardUiControl>(GameCommonFeature);
                    break;
                case InfinityChallengeSpinOption.MegaMission:
                    spotItem = await ControlFactory.CreateAndInitializeAsync<SpotMegaMissionUiControl>(GameCommonFeature);
                    break;
                case InfinityChallengeSpinOption.MegaReward:
                    spotItem = await ControlFactory.CreateAndInitializeAsync<SpotMegaRewardUiControl>(GameCommonFeature);
                    break;
                case InfinityChallengeSpinOption.TicketSmall:
                case InfinityChallengeSpinOption.TicketMedium:
                case InfinityChallengeSpinOption.TicketLarge:
                case InfinityChallengeSpinOption.TicketXl:
                case InfinityChallengeSpinOption.TicketXxl:
                    spotItem = await ControlFactory.CreateAndInitializeAsync<SpotTicketBenefitUiControl>(GameCommonFeature);
                    break;
                case InfinityChallengeSpinOption.ChestSack:
                case InfinityChallengeSpinOption.ChestBag:
                case InfinityChallengeSpinOption.ChestSilver:
                case InfinityChallengeSpinOption.ChestGold:
                case InfinityChallengeSpinOption.ChestEmerald:
                case InfinityChallengeSpinOption.Collectible1:
                case InfinityChallengeSpinOption.Collectible2:
                case InfinityChallengeSpinOption.Collectible3:
                case InfinityChallengeSpinOption.Collectible4:
                case InfinityChallengeSpinOption.Collectible5:
                case InfinityChallengeSpinOption.Collectible6:
                case InfinityChallengeSpinOption.Collectible7:
                case InfinityChallengeSpinOption.Collectible8:
                case InfinityChallengeSpinOption.Collectible9:
                case InfinityChallengeSpinOption.Collectible10:
                case InfinityChallengeSpinOption.Collectible11:
                case InfinityChallengeSpinOption.Collectible12:
                    spotItem = await ControlFactory.CreateAndInitializeAsync<SpotCollectibleBenefitUiControl>(GameCommonFeature);
                    break;
                // Any option not listed returns null without creating a control, so callers must
                // handle a null spot item.
                default:
                    return null;
            }

            // If the control factory returns null, the null-conditional call skips asset setup and
            // null is returned.
            spotItem?.InitializeDynamicAssets(assets);

            return spotItem;
        }

        public virtual async Task<InfinityChallengeWheelUiControlBase> InfinityChallengeWheelItemAsync(int segmentCount)
        {
            // Only 16, 22 and 32 have their own wheels. For example, 20 segments falls to the
            // default and gets the 16-wedge wheel.
            switch (segmentCount)
            {
                case 16:
                    return await ControlFactory.CreateAndInitializeAsync<Wedge16WheelUiControl>();
                case 22:
                    return await ControlFactory.CreateAndInitializeAsync<Wedge22WheelUiControl>();
                case 32:
                    return await ControlFactory.CreateAndInitializeAsync<Wedge32WheelUiControl>();
                default:
                    return await ControlFactory.CreateAndInitializeAsync<Wedge16WheelUiControl>();
            }
        }

        /// <summary>
        /// Virtual, so a derived factory can supply its own popup. The default loads
        /// WelcomeBoardDynamicAssets first.
        /// </summary>
        public virtual async Task<IInfinityChallengeWelcomeBoardPopup> WelcomeBoardPopupAsync()
        {
            var assets = new WelcomeBoardDynamicAssets(_game, _assetsService);
            await assets.PreloadAsync(_remoteAssetsId);

            var welcomeBoardPopup = await ControlFactory.CreateAndInitializeAsync<InfinityChallengeWelcomeBoardPopup>(GameCommonFeature);
            // Assets are attached only after the popup has been created and initialized.
            welcomeBoardPopup.InitializeDynamicAssets(assets);

            return welcomeBoardPopup;
        }
    }
}
