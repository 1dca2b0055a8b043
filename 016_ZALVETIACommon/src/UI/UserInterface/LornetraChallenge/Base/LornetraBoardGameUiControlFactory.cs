/*
 * Builds the board challenge's screens, popups, tiles and reward items and hands them back typed
 * to the interfaces their callers expect. Each control comes from the shared control factory held
 * by the base class, and some are then given data such as board info, challenge info or reward
 * values. Chest rewards funnel through InitChestIconAsync, which fills any
 * ICollectibleLayoutHolder with a chest icon and badges, while crown rewards fetch a bar icon from
 * the benefit icon factory and set an amount. Board screens and generic tiles fall back to a
 * default scene, with an error logged, when the requested one is unsupported.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.BoardGames;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using ZALVETIA.Common.UI.UserInterface.Challenges;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.BoardComplete;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.MissionComplete;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Reward;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.SkipCardPurchasePopup;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Character;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Complete;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Welcome;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base.Board;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Boards;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Dices;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Missions;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Reward;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.SkipCardPurchasePopup;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Lornetra;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.HolyWater;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Tutorial;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Welcome;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Indicator;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.Screen;
using XLog;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base
{
    /// <summary>
    /// Creates every control of the board challenge under the "LornetraBoardGame" feature, so scene
    /// lookups resolve inside that asset set. Most methods only create and initialize one control;
    /// the ones that also attach icons or text say so.
    /// </summary>
    public class LornetraBoardGameUiControlFactory : BoardChallengeGameUiControlFactoryBase, ILornetraGameUiControlFactory
    {
        #region Fields

        /// <summary>
        /// Supplies the chest and bar icons for reward items; it is separate from ControlFactory,
        /// which creates the holders those icons go into.
        /// </summary>
        private readonly IBenefitIconsUiControlFactory _benefitIconsUiControlFactory;

        /// <summary>
        /// Used only on the error paths: unsupported board type, failed tile load and unsupported
        /// chest type.
        /// </summary>
        private Logger Log = LogManager.Default.GetLogger(typeof(LornetraBoardGameUiControlFactory).Name, null);

        #endregion


        #region Properties

        /// <summary>
        /// Overriding this moves every scene lookup made in this class to another feature, except
        /// the skip-card popup, which is created without a feature key.
        /// </summary>
        protected override string GameCommonFeature => "LornetraBoardGame";


        /// <summary>
        /// Maps each board type to the variant index passed to the scene loader, for example
        /// LornetraThirdBoard to 2. A new instance is built on every read, so edits to the returned
        /// dictionary do not persist. Subclasses may override it to remap boards.
        /// </summary>
        protected virtual Dictionary<InfinityChallengeBoardType, int> _boardUiControlsId =>
            new Dictionary<InfinityChallengeBoardType, int>
            {
                {InfinityChallengeBoardType.LornetraFirstBoard, 0},
                {InfinityChallengeBoardType.LornetraSecondBoard, 1},
                {InfinityChallengeBoardType.LornetraThirdBoard, 2},
                {InfinityChallengeBoardType.LornetraFourthBoard, 3},
                {InfinityChallengeBoardType.LornetraFifthBoard, 4},
                {InfinityChallengeBoardType.LornetraSixthsBoard, 5},
            };

        #endregion


        #region Ctor

        /// <summary>
        /// All arguments except the benefit icon factory go to the base class, which exposes what
        /// the methods below use through ControlFactory, EventAggregator, AvatarProviderFunc and
        /// ChallengesImageManager.
        /// </summary>
        public LornetraBoardGameUiControlFactory(SlotsGame game,
                                               IDynamicAssetsService assetsService,
                                               IUiControlFactory controlFactory,
                                               IEventAggregator eventAggregator,
                                               Func<IUserAvatarProvider> avatarProviderFunc,
                                               Func<IChallengesImageManager> challengesImageManagerFunc,
                                               IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory,
                                               IBenefitIconsUiControlFactory benefitIconsUiControlFactory)
            : base(game, assetsService, controlFactory, eventAggregator, avatarProviderFunc,
                   challengesImageManagerFunc, specialItemsBadgeFactory)
        {
            _benefitIconsUiControlFactory = benefitIconsUiControlFactory;
        }

        #endregion


        #region IBoardChallengeGameUiControlFactory Implementation

        /// <summary>
        /// The avatar scene is loaded first, then given the provider returned by calling
        /// AvatarProviderFunc at this moment, together with the avatar and user IDs; the character
        /// is only ready after this second step.
        /// </summary>
        public override async Task<ICharacter> BoardUserAvatarAsync(string avatarId, string userSnId)
        {
            var characterSceneUiControl =
                await ControlFactory.CreateAndInitializeAsync<UserCharacterSceneUiControl>(GameCommonFeature);

            characterSceneUiControl.Initialize(AvatarProviderFunc(),
                                               avatarId,
                                               userSnId);

            return characterSceneUiControl;
        }

        /// <summary>
        /// Returns a completed task holding null instead of a map screen, so callers must handle a
        /// null result.
        /// </summary>
        public override Task<IInfinityChallengeMapScreen> InfinityChallengeMapScreenAsync()
        {
            return Task.FromResult<IInfinityChallengeMapScreen>(null);
        }

        /// <summary>
        /// Virtual so a subclass can change the panel screen type; here it is always the concrete
        /// BoardGameBoardPanelScreen.
        /// </summary>
        public virtual async Task<BoardGamePanelScreenBase> BoardGameBoardPanelScreenAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<BoardGameBoardPanelScreen>(GameCommonFeature);
        }

        /// <summary>
        /// Board types found in _boardUiControlsId load their own variant and also receive the type
        /// at creation; any other type logs an error and loads the first board's variant without
        /// passing the type. Example: LornetraThirdBoard loads variant 2, while a type missing from
        /// the map loads variant 0.
        /// </summary>
        public override async Task<IInfinityChallengeBoardUiControl> InfinityChallengeBoardScreenAsync(InfinityChallengeBoardType boardType)
        {
            LornetraBoardUiControl screen;

            if (_boardUiControlsId.ContainsKey(boardType))
            {
                screen = await ControlFactory
                    .CreateAndInitializeAsync<LornetraBoardUiControl>(GameCommonFeature, _boardUiControlsId[boardType],
                                                                  boardType);
            }
            else
            {
                Log.Error($"Unsupported board type: {boardType}. Lornetra first board UI returned.");

                screen = await ControlFactory
                    .CreateAndInitializeAsync<LornetraBoardUiControl>(GameCommonFeature,
                                                                  _boardUiControlsId[
                                                                      InfinityChallengeBoardType.LornetraFirstBoard]);
            }

            // Runs on both branches after creation has finished, so the screen holds the requested
            // type even when the first board's scene was loaded.
            screen.InitializeBoardInfo(boardType);

            return screen;
        }

        public override async Task<IInfinityChallengeMissionPopup> InfinityChallengeMissionPopupAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<LornetraChallengeMissionPopup>(GameCommonFeature);
        }

        public override async Task<IInfinityChallengeShrinkingCard> InfinityChallengeShrinkingCardAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<LornetraChallengeShrinkingCard>(GameCommonFeature);
        }

        public override async Task<InfinityChallengeCompleteMissionPopupBase> InfinityChallengeCompleteMissionPopupAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<LornetraChallengeMissionCompletePopup>(GameCommonFeature);
        }

        /// <summary>
        /// The screen is created first, then given the image manager, challenge info, mode, event
        /// aggregator and the base class's badge loader as a delegate, which it can call on its own
        /// to fetch special item badges.
        /// </summary>
        public override async Task<IChallengesIndicatorScreen> InfinityChallengeIndicatorScreenAsync(
            ChallengeInfo challengeInfo,
            IndicatorMode indicatorMode)
        {
            var screen = await ControlFactory.CreateAndInitializeAsync<LornetraChallengeIndicatorScreen>(GameCommonFeature);

            screen.Initialize(ChallengesImageManager, challengeInfo, indicatorMode, EventAggregator,
                              GetAlbumSpecialItemBadgeAsync);

            return screen;
        }

        /// <summary>
        /// Like the indicator, the popup is created first and only then given the image manager and
        /// the board reward.
        /// </summary>
        public override async Task<IInfinityChallengeTutorialPopup> InfinityChallengeTutorialPopupAsync(BoardReward reward)
        {
            var screen = await ControlFactory.CreateAndInitializeAsync<LornetraBoardTutorialPopup>(GameCommonFeature);

            screen.Initialize(ChallengesImageManager, reward);

            return screen;
        }

        /// <summary>
        /// Runs synchronously; the index is passed to the control factory as a string, so index 3
        /// asks for "3".
        /// </summary>
        public override IInfinityChallengeTutorialUiControl InfinityChallengeTutorialItemAsync(int index)
        {
            return ControlFactory
                .CreateAndInitialize<LornetraBoardTutorialUiControl>(GameCommonFeature, index.ToString());
        }

        /// <summary>
        /// The progress reducer option gets its own tile control; every other option loads a
        /// generic tile whose name is the option's enum name, so adding an option needs a matching
        /// tile scene or it ends up as the "Unknown" tile.
        /// </summary>
        public async Task<UiControl> BoardSpotItemAsync(InfinityChallengeSpinOption spinOption)
        {
            switch (spinOption)
            {
                case InfinityChallengeSpinOption.ProgressReducer:
                    return await ControlFactory
                        .CreateAndInitializeAsync<ProgressReducerTileUiControl>(GameCommonFeature);
                default:
                    return await InfinityChallengeBoardSpotItemAsync(spinOption.ToString());
            }
        }

        /// <summary>
        /// Creates the board chest tile, then fills it through InitChestIconAsync with a large
        /// chest icon and aceCardCount badges; an unsupported chest type still returns the tile,
        /// with no icons in it.
        /// </summary>
        public async Task<UiControl> CollectibleSpotItemAsync(int chestTypeId, int aceCardCount)
        {
            var chestHolder = await ControlFactory
                .CreateAndInitializeAsync<BoardChestTileUiControl>(GameCommonFeature);

            await InitChestIconAsync(chestHolder, chestTypeId, aceCardCount,
                                     BenefitIconUiControlSize.Large);

            return chestHolder;
        }

        /// <summary>
        /// Same steps as the board spot version, but in the top panel holder and with the default
        /// icon size.
        /// </summary>
        public async Task<LayoutElementUiControl> CollectibleTopPanelItemAsync(int chestTypeId, int aceCardCount)
        {
            var chestHolder = await ControlFactory
                .CreateAndInitializeAsync<BoardGameCollectibleTopPanelRewardUiControl>(GameCommonFeature);

            await InitChestIconAsync(chestHolder, chestTypeId, aceCardCount,
                                     BenefitIconUiControlSize.Default);

            return chestHolder;
        }

        public async Task<BoardGameCoinsTopPanelRewardUiControl> CoinsTopPanelItemAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<BoardGameCoinsTopPanelRewardUiControl>(GameCommonFeature);
        }

        /// <summary>
        /// The popup is created, then given the reward value, spin option and reward type before it
        /// is returned.
        /// </summary>
        public override async Task<IInfinityChallengeRewardPopup> InfinityChallengeRewardPopupAsync(double reward, InfinityChallengeSpinOption spinOption, InfinityChallengeRewardType rewardType)
        {
            var screen = await ControlFactory.CreateAndInitializeAsync<LornetraBoardRewardPopup>(GameCommonFeature);

            screen.Initialize(reward, spinOption, rewardType);

            return screen;
        }

        /// <summary>
        /// The welcome and complete popups use the same chest fill as board tiles, each in its own
        /// holder type and with a large icon.
        /// </summary>
        public async Task<LayoutElementUiControl> WelcomeBoardPopupChestRewardAsync(int chestTypeId, int aceCardCount)
        {
            var chestHolder = await ControlFactory
                .CreateAndInitializeAsync<BoardGameWelcomePopupChestHolder>(GameCommonFeature);

            await InitChestIconAsync(chestHolder, chestTypeId, aceCardCount,
                                     BenefitIconUiControlSize.Large);

            return chestHolder;
        }

        /// <summary>
        /// Differs from the welcome version only in the holder type created.
        /// </summary>
        public async Task<LayoutElementUiControl> CompleteBoardPopupChestRewardAsync(int chestTypeId,
                                                                                     int aceCardCount)
        {
            var chestHolder = await ControlFactory
                .CreateAndInitializeAsync<CompletePopupChestHolderUiControl>(GameCommonFeature);

            await InitChestIconAsync(chestHolder, chestTypeId, aceCardCount,
                                     BenefitIconUiControlSize.Large);

            return chestHolder;
        }

        /// <summary>
        /// Fetches the bar icon first, with 0 as its type ID, then creates the crown holder,
        /// attaches the icon and sets the amount; the welcome popup and top panel versions below
        /// follow the same steps with their own holder types.
        /// </summary>
        public async Task<LayoutElementUiControl> CompletePopupBarPointsRewardAsync(int amount)
        {
            var icon =
                await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Bar, 0,
                                                                            BenefitIconUiControlSize.Large);

            var crownReward = await ControlFactory
                .CreateAndInitializeAsync<CompletePopupCrownRewardUiControl>(GameCommonFeature);

            crownReward.AttachIcon(icon);
            crownReward.SetAmount(amount);

            return crownReward;
        }

        /// <summary>
        /// The coins text arrives already formatted by the caller and is set as given; no number
        /// formatting happens here.
        /// </summary>
        public async Task<TextLayoutElementUiControl> WelcomeBoardPopupCoinsRewardAsync(
            string formattedCoinsReward)
        {
            var coinsReward = await ControlFactory
                .CreateAndInitializeAsync<BoardGameWelcomePopupCoinsHolder>(GameCommonFeature);

            coinsReward.SetCoinsRewardText(formattedCoinsReward);

            return coinsReward;
        }

        public async Task<TextLayoutElementUiControl> CompleteBoardPopupCoinsRewardAsync(
            string formattedCoinsReward)
        {
            var coinsReward = await ControlFactory
                .CreateAndInitializeAsync<CompletePopupCoinsHolderUiControl>(GameCommonFeature);

            coinsReward.SetCoinsRewardText(formattedCoinsReward);

            return coinsReward;
        }

        public async Task<IBoardGameWelcomePopup> WelcomeBoardPopupAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<BoardGameWelcomePopup>(GameCommonFeature);
        }
        
        public async Task<LayoutElementUiControl> WelcomePopupRewardSeparatorAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<WelcomePopupRewardSeparator>(GameCommonFeature);
        }

        public async Task<LayoutElementUiControl> WelcomePopupBarPointsRewardAsync(int amount)
        {
            var icon =
                await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Bar, 0,
                                                                            BenefitIconUiControlSize.Large);

            var crownReward = await ControlFactory
                .CreateAndInitializeAsync<WelcomePopupCrownRewardUiControl>(GameCommonFeature);

            crownReward.AttachIcon(icon);
            crownReward.SetAmount(amount);

            return crownReward;
        }
        
        public async Task<LayoutElementUiControl> CompletePopupRewardSeparatorAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<CompletePopupRewardSeparator>(GameCommonFeature);
        }

        public async Task<IBoardGameCompletePopup> BoardGameBoardCompletePopupAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<BoardGameCompleteBoardPopup>(GameCommonFeature);
        }

        /// <summary>
        /// Not async: the control factory's task is passed back unchanged instead of being awaited
        /// here.
        /// </summary>
        public Task<DicesUiControl> DicesControlAsync()
        {
            return ControlFactory
                .CreateAndInitializeAsync<DicesUiControl>(GameCommonFeature);
        }

        /// <summary>
        /// Called without the feature key, unlike every other control here, so its scene is not
        /// looked up under "LornetraBoardGame".
        /// </summary>
        public override async Task<ISkipCardPurchasePopup> SkipCardPurchasePopupAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<LornetraSkipCardPurchasePopup>();
        }

        /// <summary>
        /// The caller chooses the scene by name, passed as the extra argument after the feature
        /// key.
        /// </summary>
        public async Task<HolyWaterWheelScreen> HolyWaterWheelScreenAsync(string sceneName)
        {
            return await ControlFactory
                .CreateAndInitializeAsync<HolyWaterWheelScreen>(GameCommonFeature, sceneName);
        }

        public async Task<LornetraCharacter> MainCharacterAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<LornetraCharacter>(GameCommonFeature);
        }

        public async Task<LayoutElementUiControl> TopPanelRewardSeparatorAsync()
        {
            return await ControlFactory
                .CreateAndInitializeAsync<BoardRewardSeparator>(GameCommonFeature);
        }

        /// <summary>
        /// Same steps as the other crown rewards, here with the top panel holder.
        /// </summary>
        public async Task<LayoutElementUiControl> TopPanelBarPointsRewardAsync(int amount)
        {
            var icon =
                await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Bar, 0,
                                                                            BenefitIconUiControlSize.Large);

            var crownReward = await ControlFactory
                .CreateAndInitializeAsync<BoardGameCrownTopPanelReward>(GameCommonFeature);

            crownReward.AttachIcon(icon);
            crownReward.SetAmount(amount);

            return crownReward;
        }

        /// <summary>
        /// Tries the named tile and, if that load throws any exception, logs it and loads the
        /// "Unknown" tile instead; a failure while loading "Unknown" is not caught and reaches the
        /// caller.
        /// </summary>
        private async Task<UiControl> InfinityChallengeBoardSpotItemAsync(string tileName)
        {
            BoardGameTileUiControl tileUiControl;
            try
            {
                tileUiControl =
                    await ControlFactory.CreateAndInitializeAsync<BoardGameTileUiControl>(GameCommonFeature, tileName);
            }
            catch (System.Exception e)
            {
                Log.Error($"Unsupported tile type: {tileName}", e);

                tileUiControl =
                    await ControlFactory.CreateAndInitializeAsync<BoardGameTileUiControl>(GameCommonFeature, "Unknown");
            }

            return tileUiControl;
        }

        /// <summary>
        /// Every caller here passes the size explicitly. A null chest icon logs an error and
        /// returns, leaving the holder with no chest and no badges. Otherwise the chest is attached
        /// first, then one badge is requested per ace card, one after another, and each non-null
        /// badge is attached. Example: aceCardCount 2 with one null badge attaches one badge; zero
        /// or a negative count attaches none.
        /// </summary>
        private async Task InitChestIconAsync(ICollectibleLayoutHolder chestHolder,
                                                                int chestTypeId,
                                                                int aceCardCount,
                                                                BenefitIconUiControlSize iconSize = BenefitIconUiControlSize.Large)
        {
                var chestUiControl =
                    await _benefitIconsUiControlFactory.GetBenefitIconUiControl(BenefitIconType.Chest, chestTypeId,
                                                                                iconSize);

                if (chestUiControl == null)
                {
                    Log.Error("Unsupported chest type.");
                    return;
                }

                chestHolder.AttachChestIcon(chestUiControl);

                for (int i = 0; i < aceCardCount; i++)
                {
                    // The default token is CancellationToken.None, so these badge requests cannot
                    // be cancelled from here.
                    LayoutElementUiControl badgeLayoutElement =
                        await GetAlbumSpecialItemBadgeAsync(default(System.Threading.CancellationToken));

                    if (badgeLayoutElement != null)
                    {
                        chestHolder.AttachBadgeIcon(badgeLayoutElement);
                    }
                }
        }
        #endregion
    }

}
