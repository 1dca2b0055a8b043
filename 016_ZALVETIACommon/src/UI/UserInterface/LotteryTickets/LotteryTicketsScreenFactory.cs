/*
 * Builds the lottery ticket UI controls and picks between two visual variants on each call. Three
 * methods read the Lottery_NewLook feature flag and create either the new-look class or the
 * default class. Callers get the same interface or base type either way, so they never branch on
 * the flag themselves. The tooltip and tutorial methods have one variant each and go through the
 * base class helpers rather than calling the control factory directly. Of those, only the tutorial
 * uses the overlay helper.
 */
using ZALVETIA.Common.UserInterface.Factory;
using ZALVETIA.Common.UserInterface.LotteryTickets;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using ZALVETIA.Common.UserInterface.Overlay;
using ZALVETIA.Common.UserInterface.Popups;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.LotteryTickets
{
    public class LotteryTicketsScreenFactory : ScreenFactoryBase, ILotteryTicketsScreenFactory
    {
        /// <summary>
        /// Read on every call and never cached. A change to the Lottery_NewLook flag therefore
        /// affects controls created afterwards, not ones already built.
        /// </summary>
        private readonly IFeaturesChecker _featureChecker;
        public LotteryTicketsScreenFactory(ILoadingOverlayController loadingOverlayManager, IResourceManager resourceManager, SlotsGame game, IDispatcher dispatcher, IEventAggregator eventAggregator, IUiControlFactory uiFactory, IFeaturesChecker featureChecker)
            : base(loadingOverlayManager, resourceManager, game, dispatcher, eventAggregator, uiFactory)
        {
            _featureChecker = featureChecker;
        }

        /// <summary>
        /// Returns the unlocked inventory widget. The default branch names its type in the
        /// ZALVETIA.Common.UserInterface.LotteryTickets namespace, which is not this file's
        /// namespace.
        /// </summary>
        public async Task<ITicketInventoryUiControl> GetLotteryTicketUiControl()
        {
            if (_featureChecker.IsEnabled(FeatureType.Lottery_NewLook))
            {
                return await ControlFactory.CreateAndInitializeAsync<TicketInventoryNewUiControl>();
            }
            
            return await ControlFactory.CreateAndInitializeAsync<ZALVETIA.Common.UserInterface.LotteryTickets.TicketInventoryUiControl>();
        }

        /// <summary>
        /// Both branches yield a subclass of the abstract TicketsToaster, so callers only use its
        /// shared show, hide and text methods.
        /// </summary>
        public async Task<TicketsToaster> GetLotteryTicketsToasterAsync()
        {
            if (_featureChecker.IsEnabled(FeatureType.Lottery_NewLook))
            {
                return await ControlFactory.CreateAndInitializeAsync<TicketsToasterNewLook>();
            }

            return await ControlFactory.CreateAndInitializeAsync<ZALVETIA.Common.UserInterface.LotteryTickets.TicketsToasterDefault>();
        }

        public Task<LotteryTopPanelTooltip> GetLotteryTopPanelTooltipAsync()
        {
            return GetUiControlAsync(() => ControlFactory.CreateAndInitializeAsync<ZALVETIA.Common.UserInterface.LotteryTickets.LotteryTopPanelTooltip>());
        }

        /// <summary>
        /// Builds the LotteryTutorial popup through GetUiControlWithOverlayAsync, unlike the two
        /// tooltip methods, which use GetUiControlAsync.
        /// </summary>
        public Task<LotteryTutorial> PachinkoTutorialPopup()
        {
            return GetUiControlWithOverlayAsync(() => ControlFactory.CreateAndInitializeAsync<ZALVETIA.Common.UserInterface.Popups.LotteryTutorial>());
        }

        public Task<LotteryTopPanelLockedTooltip> GetLotteryLockedTooltipAsync()
        {
            return GetUiControlAsync(() => ControlFactory.CreateAndInitializeAsync<LotteryTopPanelLockedTooltip>());
        }

        public async Task<ITicketInventoryUiControl> GetLockedTicketUiControl()
        {
            if (_featureChecker.IsEnabled(FeatureType.Lottery_NewLook))
            {
                return await ControlFactory.CreateAndInitializeAsync<TicketLockedInventoryNewLookUiControl>();
            }

            return await ControlFactory.CreateAndInitializeAsync<ZALVETIA.Common.UserInterface.LotteryTickets.TicketLockedInventoryUiControl>();
        }
    }
}
