/*
 * Turns each infinity challenge UI request into a concrete control created through ControlFactory.
 * Some controls then get extra setup from the base class's image manager, event aggregator or
 * badge lookup, or from the reward passed in. Board screens are chosen by board type among three
 * realm boards. The map screen is created first and then given a newly created location control.
 * The tutorial popup is initialized with the reward once it exists. Every control is returned
 * through its interface, already created and initialized.
 */
using System;
using System.Threading.Tasks;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.Screen;
using XLog;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.Challenges;
using ZALVETIA.Common.UI.UserInterface.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map.Location;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.BoardUI;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.Boards;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.Map;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.Map.Locations;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame
{
    /// <summary>
    /// The four elements infinity challenge's controls (the board resolver's factory while that
    /// game is on): its realm boards, indicator, map with its location, board panel and tutorial,
    /// the shared board controls from the base.
    /// </summary>
    public class InfinityChallengeUiControlFactory : InfinityChallengeUiControlFactoryBase
    {
        /// <summary>
        /// This logger is used only to report unsupported board types.
        /// </summary>
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(InfinityChallengeUiControlFactory));

        /// <summary>
        /// All dependencies are forwarded to the base class; this class keeps no state of its own.
        /// </summary>
        public InfinityChallengeUiControlFactory(SlotsGame game,
            IDynamicAssetsService assetsService,
            IUiControlFactory controlFactory,
            IEventAggregator eventAggregator,
            Func<IUserAvatarProvider> avatarProviderFunc,
            Func<IChallengesImageManager> challengesImageManagerFunc,
            IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory)
            : base(game, assetsService, controlFactory, eventAggregator, avatarProviderFunc, challengesImageManagerFunc, specialItemsBadgeFactory)
        {
        }

        /// <summary>
        /// The realm boards that stand (air, fire, water); another board is logged and none made.
        /// </summary>
        public override async Task<IInfinityChallengeBoardUiControl> InfinityChallengeBoardScreenAsync(InfinityChallengeBoardType boardType)
        {
            // AirRealm maps to board 3, FireRealm to board 4 and WaterRealm to board 5. Any other
            // value, Undefined included, falls through to the error below.
            switch (boardType)
            {
                case InfinityChallengeBoardType.AirRealm:
                    return await ControlFactory.CreateAndInitializeAsync<InfinityGameBoard3UiControl>();
                case InfinityChallengeBoardType.FireRealm:
                    return await ControlFactory.CreateAndInitializeAsync<InfinityGameBoard4UiControl>();
                case InfinityChallengeBoardType.WaterRealm:
                    return await ControlFactory.CreateAndInitializeAsync<InfinityGameBoard5UiControl>();
            }
            // An unsupported type is logged and null is returned instead of an exception, so
            // callers must handle a null board.
            Log.Error($"Unsupported board type: {boardType}.");
            return null;
        }

        public override async Task<IChallengesIndicatorScreen> InfinityChallengeIndicatorScreenAsync(ChallengeInfo challengeInfo, IndicatorMode indicatorMode)
        {
            // Setup happens after CreateAndInitializeAsync has finished.
            // GetAlbumSpecialItemBadgeAsync is passed as a delegate, so the screen can request
            // badges later rather than receiving them now.
            var screen = await ControlFactory.CreateAndInitializeAsync<InfinityChallengeIndicatorScreen>();
            screen.Initialize(ChallengesImageManager, challengeInfo, indicatorMode, EventAggregator, GetAlbumSpecialItemBadgeAsync);
            return screen;
        }

        /// <summary>
        /// The map with its location item attached.
        /// </summary>
        public override async Task<IInfinityChallengeMapScreen> InfinityChallengeMapScreenAsync()
        {
            // The location control is created only after the map exists. AttachLocation puts the
            // location's node under the map and forwards its events.
            var map = await ControlFactory.CreateAndInitializeAsync<InfinityChallengeMapScreen>();
            map.AttachLocation(await InfinityLocationItemAsync());
            return map;
        }

        /// <summary>
        /// This runs synchronously despite its name. The index goes to CreateAndInitialize as a
        /// string, so index 2 is passed as "2".
        /// </summary>
        public override IInfinityChallengeTutorialUiControl InfinityChallengeTutorialItemAsync(int index)
        {
            return ControlFactory.CreateAndInitialize<InfinityChallengeTutorialUiControlBase>(index.ToString());
        }

        public override async Task<IInfinityChallengeTutorialPopup> InfinityChallengeTutorialPopupAsync(BoardReward reward)
        {
            // The popup's node lookups are done by the time this returns, and Initialize needs
            // them to read its pages and placeholder.
            var popup = await ControlFactory.CreateAndInitializeAsync<InfinityChallengeTutorialPopup>();
            // The reward is passed on to the popup's page factory before the pages are built.
            popup.Initialize(ChallengesImageManager, reward);
            return popup;
        }

        public override async Task<ILocationUiControl> InfinityLocationItemAsync()
        {
            return await ControlFactory.CreateAndInitializeAsync<LocationUiControl>();
        }

        public override async Task<IInfinityChallengeBoardPanelScreen> InfinityChallengeBoardPanelScreenAsync()
        {
            return await ControlFactory.CreateAndInitializeAsync<InfinityChallengeBoardPanelScreen>();
        }
    }
}
