/*
 * Builds the chase-specific UI for whichever chase the availability provider reports. That UI
 * covers the lobby button, the progress indicator, the chase, completion and summary popups, and
 * three widgets built only for St Patrick. Each public method asks the provider for the chase on
 * every call, then maps that chase to a concrete control type created through
 * ControlFactory.CreateAndInitializeAsync. Popups and the St Patrick widgets are wrapped in
 * GetUiControlWithOverlayAsync, while the indicator and lobby button are created without it. The
 * two Pink Panther chase types share control classes and differ only by the base path string
 * passed to them. A chase type not matched by a method yields null, so callers must handle a
 * missing control.
 */
using Slots.Common;
using Slots.Common.Screen;
using Evtero.Scene.V3;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Chase;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UI.UserInterface.Lobby.Items;
using ZALVETIA.Common.UserInterface;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.UserInterface.Challenges.PinkPantherChase;
using ZALVETIA.Common.UserInterface.Challenges.July4;
using ZALVETIA.Common.UserInterface.Factory;
using ZALVETIA.Common.UserInterface.Lobby.Items;
using System;
using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;
using ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase;
using ZALVETIA.Common.UI.UserInterface.Challenges.PinkPantherChase;
using ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase;
using ZALVETIA.Common.UserInterface.Overlay;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Factory
{
    public class ChallengeChaseScreenFactory : ScreenFactoryBase, IChallengeChaseScreenFactory
    {
        /// <summary>
        /// The number of line controls and star controls built for the July 4 popup, 7 and 50,
        /// created one by one before the popup itself.
        /// </summary>
        private const int July4LinesCount = 7;
        private const int July4StarsCount = 50;

        /// <summary>
        /// Base path strings passed to the shared Pink Panther control classes, which are the only
        /// thing that separates the standard and Valentine variants.
        /// </summary>
        private const string PinkPantherBase = "PinkPantherChase";
        private const string ValentinePinkPantherBase = "ValentinePinkPantherChase";

        /// <summary>
        /// Invoked lazily when the first indicator screen is built; its result is cached in
        /// _challengesImageManager and reused while that field is non-null.
        /// </summary>
        private readonly Func<IChallengesImageManager> _challengesImageManagerFunc;
        /// <summary>
        /// Invoked on every badge request in GetAlbumSpecialItemBadge, so a badge factory is
        /// fetched anew each time rather than held by this class.
        /// </summary>
        private readonly Func<IAlbumSpecialItemBadgeFactory> _badgeControllerFunc;
        private readonly IChaseAvailabilityProvider _chaseAvailabilityProvider;
        private readonly IFeaturesChecker _featuresChecker;

        /// <summary>
        /// Each tooltip controller delegate is invoked once per popup creation, and its result is
        /// handed to that popup's InitContent.
        /// </summary>
        private readonly Func<ChallengeChaseTooltipController<ChallengeJuly4TooltipUiControl>> _july4TooltipControllerFunc;
        private readonly Func<ChallengeChaseTooltipController<AutumnChaseTooltipUiControl>> _autumnChaseTooltipControllerFunc;
        private readonly Func<ChallengeChaseTooltipController<PinkPantherChaseTooltipUiControl>> _pinkPantherChaseTooltipControllerFunc;
        private readonly Func<ChallengeChaseTooltipController<StPatrickChaseTooltipUiControl>> _stPatrickChaseTooltipControllerFunc;
        private readonly Func<ChallengeChaseTooltipController<AztecDigChaseTooltipUiControl>> _aztecDigChaseTooltipControllerFunc;

        /// <summary>
        /// Cache for the image manager shared by every indicator screen this factory initializes.
        /// </summary>
        private IChallengesImageManager _challengesImageManager;

        public ChallengeChaseScreenFactory(ILoadingOverlayController loadingOverlayManager, IResourceManager resourceManager, SlotsGame game, IDispatcher dispatcher,
            IEventAggregator eventAggregator, IChaseAvailabilityProvider chaseAvailabilityProvider, IFeaturesChecker featuresChecker, Func<ChallengeChaseTooltipController<ChallengeJuly4TooltipUiControl>> july4TooltipControllerFunc,
            Func<ChallengeChaseTooltipController<AutumnChaseTooltipUiControl>> autumnChaseTooltipControllerFunc, Func<ChallengeChaseTooltipController<PinkPantherChaseTooltipUiControl>> pinkPantherChaseTooltipControllerFunc,
            Func<ChallengeChaseTooltipController<StPatrickChaseTooltipUiControl>> stPatrickChaseTooltipControllerFunc, Func<ChallengeChaseTooltipController<AztecDigChaseTooltipUiControl>> aztecDigChaseTooltipControllerFunc,
            Func<IChallengesImageManager> challengesImageManagerFunc, IUiControlFactory uiControlFactory, Func<IAlbumSpecialItemBadgeFactory> badgeControllerFunc)
            : base(loadingOverlayManager, resourceManager, game, dispatcher, eventAggregator, uiControlFactory)
        {
            _challengesImageManagerFunc = challengesImageManagerFunc;
            _badgeControllerFunc = badgeControllerFunc;
            _chaseAvailabilityProvider = chaseAvailabilityProvider;
            _featuresChecker = featuresChecker;

            _july4TooltipControllerFunc = july4TooltipControllerFunc;
            _autumnChaseTooltipControllerFunc = autumnChaseTooltipControllerFunc;
            _pinkPantherChaseTooltipControllerFunc = pinkPantherChaseTooltipControllerFunc;
            _stPatrickChaseTooltipControllerFunc = stPatrickChaseTooltipControllerFunc;
            _aztecDigChaseTooltipControllerFunc = aztecDigChaseTooltipControllerFunc;
        }

        /// <summary>
        /// The indicator is created without the loading overlay. If the current chase matches no
        /// case, indicatorScreen stays null, Initialize is skipped through the null-conditional
        /// call, and null is returned.
        /// </summary>
        public async Task<ChallengeChaseIndicatorScreenBase> CreateIndicatorScreenAsync(ChallengeInfo challengeInfo, IndicatorMode indicatorMode)
        {
            ChallengeChaseIndicatorScreenBase indicatorScreen = null;
            switch (_chaseAvailabilityProvider.GetCurrentChase())
            {
                case ChaseType.Autumn:
                    indicatorScreen = await ControlFactory.CreateAndInitializeAsync<AutumnChaseIndicatorScreen>();
                    break;
                case ChaseType.PinkPanther:
                    indicatorScreen = await ControlFactory.CreateAndInitializeAsync<PinkPantherChaseIndicatorScreen>(PinkPantherBase);
                    break;
                case ChaseType.ValentinePinkPanther:
                    indicatorScreen = await ControlFactory.CreateAndInitializeAsync<PinkPantherChaseIndicatorScreen>(ValentinePinkPantherBase);
                    break;
                case ChaseType.Liberty:
                    indicatorScreen = await ControlFactory.CreateAndInitializeAsync<ChallengeJuly4IndicatorScreen>();
                    break;
                case ChaseType.StPatrick:
                    indicatorScreen = await ControlFactory.CreateAndInitializeAsync<StPatrickChaseIndicatorScreen>();
                    break;
                case ChaseType.AztecDig:
                    indicatorScreen = await ControlFactory.CreateAndInitializeAsync<AztecDigChaseIndicatorScreen>();
                    break;
            }
            // The image manager is resolved even when no indicator was created, so the first call
            // always fixes the cached instance.
            _challengesImageManager = _challengesImageManager ?? _challengesImageManagerFunc.Invoke();
            // GetAlbumSpecialItemBadge is passed as a delegate, so the screen can request a badge
            // later with its own cancellation token instead of receiving one now.
            indicatorScreen?.Initialize(_challengesImageManager, challengeInfo, indicatorMode, EventAggregator, GetAlbumSpecialItemBadge);
            return indicatorScreen;
        }

        /// <summary>
        /// Like the indicator, the lobby button is created without the overlay and is null for an
        /// unmatched chase.
        /// </summary>
        public async Task<IFeatureLobbyButton> CreateLobbyButtonAsync()
        {
            IFeatureLobbyButton lobbyButton = null;
            switch (_chaseAvailabilityProvider.GetCurrentChase())
            {
                case ChaseType.Autumn:
                    // For Autumn, the HalloweenLobbyButton feature flag picks between two button
                    // classes, and only the chosen one is created.
                    lobbyButton = _featuresChecker.IsEnabled(FeatureType.HalloweenLobbyButton)
                        ? await ControlFactory.CreateAndInitializeAsync<LobbyAutumnChaseHalloweenButton>()
                        : await ControlFactory.CreateAndInitializeAsync<LobbyAutumnChaseButton>();
                    break;
                case ChaseType.Liberty:
                    lobbyButton = await ControlFactory.CreateAndInitializeAsync<LobbyChallengeJuly4Button>();
                    break;
                case ChaseType.PinkPanther:
                    lobbyButton = await ControlFactory.CreateAndInitializeAsync<LobbyPinkPantherChaseButton>(PinkPantherBase);
                    break;
                case ChaseType.ValentinePinkPanther:
                    lobbyButton = await ControlFactory.CreateAndInitializeAsync<LobbyPinkPantherChaseButton>(ValentinePinkPantherBase);
                    break;
                case ChaseType.StPatrick:
                    lobbyButton = await ControlFactory.CreateAndInitializeAsync<LobbyStPatrickChaseButton>();
                    break;
                case ChaseType.AztecDig:
                    lobbyButton = await ControlFactory.CreateAndInitializeAsync<LobbyAztecChaseButton>();
                    break;
            }
            return lobbyButton;
        }

        /// <summary>
        /// This method is not async and hands back the helper's task directly. For an unmatched
        /// chase the Task reference itself is null, not a completed task holding null, so a caller
        /// must check it before awaiting.
        /// </summary>
        public Task<IChallengeChasePopup> CreateChasePopupAsync()
        {
            switch (_chaseAvailabilityProvider.GetCurrentChase())
            {
                case ChaseType.Autumn:
                    return CreateAutumnChasePopupAsync();
                case ChaseType.Liberty:
                    return CreateJuly4PopupAsync();
                case ChaseType.PinkPanther:
                    return CreatePinkPantherChasePopupAsync(PinkPantherBase);
                case ChaseType.ValentinePinkPanther:
                    return CreatePinkPantherChasePopupAsync(ValentinePinkPantherBase);
                case ChaseType.StPatrick:
                    return CreateStPatrickChasePopupAsync();
                case ChaseType.AztecDig:
                    return CreateAztecDigChasePopupAsync();
            }
            return null;
        }

        private async Task<IChallengeChasePopup> CreateAutumnChasePopupAsync()
        {
            // The popup is created inside the overlay wrapper, and its tooltip controller is
            // obtained only after the popup exists.
            var autumnChasePopup = await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<AutumnChasePopup>());
            autumnChasePopup.InitContent(_autumnChaseTooltipControllerFunc.Invoke());
            return autumnChasePopup;
        }

        private async Task<IChallengeChasePopup> CreateJuly4PopupAsync()
        {
            // Both lists are built before the popup and its overlay. That is 7 + 50 = 57 awaited
            // control creations in sequence before GetUiControlWithOverlayAsync starts.
            var lineItems = await GetChallengeJuly4LineUiControls();
            var starItems = await GetChallengeJuly4StarUiControls();
            var challengeJuly4Popup = await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<ChallengeJuly4Popup>());
            // The line and star lists are handed over in the order the popup's InitContent takes
            // them: tooltip controller, lines, stars.
            challengeJuly4Popup.InitContent(_july4TooltipControllerFunc.Invoke(), lineItems, starItems);
            return challengeJuly4Popup;
        }

        private async Task<IChallengeChasePopup> CreatePinkPantherChasePopupAsync(string pathBase)
        {
            // The same pathBase goes to the popup and to its tooltip controller, so both resolve
            // content under one base.
            var popup = await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<PinkPantherChasePopup>(pathBase));

            var tooltipController = _pinkPantherChaseTooltipControllerFunc.Invoke();
            // SetBasePath is called before InitContent, so the controller already knows its base
            // when the popup receives it.
            tooltipController.SetBasePath(pathBase);

            popup.InitContent(tooltipController);
            return popup;
        }

        private async Task<IChallengeChasePopup> CreateStPatrickChasePopupAsync()
        {
            // St Patrick follows the same pattern as Autumn: an overlay-wrapped popup creation,
            // then a fresh tooltip controller passed to InitContent.
            var stChasePopup = await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<StPatrickChasePopup>());
            stChasePopup.InitContent(_stPatrickChaseTooltipControllerFunc.Invoke());
            return stChasePopup;
        }

        private async Task<IChallengeChasePopup> CreateAztecDigChasePopupAsync()
        {
            // Aztec Dig uses the same overlay-then-tooltip sequence with its own popup and
            // controller types.
            var aztecDigPopup = await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<AztecDigChasePopup>());
            aztecDigPopup.InitContent(_aztecDigChaseTooltipControllerFunc.Invoke());
            return aztecDigPopup;
        }

        private async Task<List<ChallengeJuly4LineUiControl>> GetChallengeJuly4LineUiControls()
        {
            List<ChallengeJuly4LineUiControl> items = new List<ChallengeJuly4LineUiControl>();
            var itemsNum = July4LinesCount;

            // The loop counts down from 7 to 1 and adds one control per pass. Each creation is
            // awaited before the next, so the list holds exactly 7 controls in creation order.
            while (itemsNum > 0)
            {
                items.Add(await ControlFactory.CreateAndInitializeAsync<ChallengeJuly4LineUiControl>());
                itemsNum--;
            }

            return items;
        }

        private async Task<List<ChallengeJuly4StarUiControl>> GetChallengeJuly4StarUiControls()
        {
            List<ChallengeJuly4StarUiControl> items = new List<ChallengeJuly4StarUiControl>();
            var itemsNum = July4StarsCount;

            // The loop counts down from 50 to 1, awaiting each creation in turn, which yields 50
            // star controls.
            while (itemsNum > 0)
            {
                items.Add(await ControlFactory.CreateAndInitializeAsync<ChallengeJuly4StarUiControl>());
                itemsNum--;
            }

            return items;
        }

        /// <summary>
        /// Every matched chase is wrapped in the overlay. Liberty uses the general
        /// ChallengeCompletePopup rather than a chase-specific class, and an unmatched chase
        /// returns null.
        /// </summary>
        public async Task<IChallengeCompletePopup> CreateChallengeCompletePopupAsync(ChallengeInfo challengeInfo)
        {
            switch (_chaseAvailabilityProvider.GetCurrentChase())
            {
                case ChaseType.Autumn:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<AutumnChaseCompletePopup>());
                case ChaseType.PinkPanther:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<PinkPantherChaseCompletePopup>(PinkPantherBase));
                case ChaseType.ValentinePinkPanther:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<PinkPantherChaseCompletePopup>(ValentinePinkPantherBase));
                case ChaseType.Liberty:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<ChallengeCompletePopup>());
                case ChaseType.StPatrick:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<StPatrickChaseCompletePopup>());
                case ChaseType.AztecDig:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<AztecDigChaseCompletePopup>());
            }
            return null;
        }

        public async Task<IChallengeChaseSummaryPopup> CreateSummaryPopupAsync()
        {
            // The provider is asked for the finished chase, not the current one, so the summary
            // matches the chase that ended even if another is now running.
            switch (_chaseAvailabilityProvider.GetFinishedChase())
            {
                case ChaseType.Autumn:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<AutumnChaseCongratulationPopup>());
                case ChaseType.PinkPanther:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<PinkPantherChaseCongratulationPopup>(PinkPantherBase));
                case ChaseType.ValentinePinkPanther:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<PinkPantherChaseCongratulationPopup>(ValentinePinkPantherBase));
                case ChaseType.Liberty:
                    // The Liberty summary uses the July 4 congratulation popup. As in the other
                    // methods, Pink Panther variants share one class and differ by base path.
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<ChallengeJuly4CongratulationPopup>());
                case ChaseType.StPatrick:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<StPatrickChaseCongratulationPopup>());
                case ChaseType.AztecDig:
                    return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<AztecDigChaseCongratulationPopup>());
            }
            return null;
        }

        public async Task<ChallengeChaseProgressBarCheckpointUiControlBase> CreateProgressBarCheckpointUiControlAsync(ContainerNode holder)
        {
            // Only St Patrick has a progress bar checkpoint control; every other chase gets null.
            // The holder node is passed straight into the control's creation.
            var currentChase = _chaseAvailabilityProvider.GetCurrentChase();
            if (currentChase == ChaseType.StPatrick)
                return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<StPatrickChaseProgressBarCheckpointUiControl>(holder));
            return null;
        }

        public async Task<ChallengeChaseTopPanelUiControlBase> CreateTopPanelUiControlAsync(CancellationToken cancellationToken)
        {
            // The top panel exists only for St Patrick. The cancellation token is forwarded to the
            // control's creation, and other chases return null.
            var currentChase = _chaseAvailabilityProvider.GetCurrentChase();
            if (currentChase == ChaseType.StPatrick)
                return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<StPatrickChaseTopPanelUiControl>(cancellationToken));
            return null;
        }

        public async Task<ChallengeChaseDoublePhoenixTooltipUiControlBase> CreateDoublePhoenixTooltipUiControl(CancellationToken cancellationToken)
        {
            // The double phoenix tooltip is built only for St Patrick and receives the caller's
            // cancellation token; any other chase yields null.
            var currentChase = _chaseAvailabilityProvider.GetCurrentChase();
            if (currentChase == ChaseType.StPatrick)
                return await GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<StPatrickChaseDoublePhoenixTooltipUiControl>(cancellationToken));
            return null;
        }

        /// <summary>
        /// Serves as the badge delegate given to indicator screens. Each call fetches a badge
        /// factory from _badgeControllerFunc and requests a Regular-size special item, passing the
        /// caller's token through.
        /// </summary>
        private async Task<LayoutElementUiControl> GetAlbumSpecialItemBadge(CancellationToken token)
        {
            return await _badgeControllerFunc().GetSpecialItem(SpecialItemBadgeSize.Regular, token);
        }
    }
}
