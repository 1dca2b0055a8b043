/*
 * Keeps the base total-win footer component's wiring and changes only the footer it builds, which
 * CreateFooter produces as a FooterWithChangeBetRequest.
 */
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Footer
{
    internal class FooterWithChangeBetRequestComponent : FooterWithTotalWinComponent
    {
        /// <summary>
        /// Adds no dependencies of its own: every service goes to the base unchanged, and the
        /// override reads the event aggregator and facelift checker back from the base's fields.
        /// </summary>
        public FooterWithChangeBetRequestComponent(
            IEventAggregator eventAggregator,
            IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession,
            IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper,
            IGraphicsSlotParams slotParams) : base(
                eventAggregator,
                controlFactory,
                faceliftFeatureChecker,
                gameSession,
                featuresChecker,
                skinableUnitKeeper,
                slotParams)
        {
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            // The lambda hands construction to PostConstructionFactory, so IsAutoSpinsEnabled is
            // read when that delegate runs, not when CreateFooter is called.
            return PostConstructionFactory.Create<FooterWithChangeBetRequest, ISlotFooter>(() => new FooterWithChangeBetRequest(
                          IsAutoSpinsEnabled,
                          _eventAggregator,
                          _faceliftFeatureChecker), footerScene);
        }
    }
}
