/*
 * Footer component for portrait layout that keeps the total-win behaviour of its base and swaps in
 * portrait pieces. CreateFooterScene builds and initializes a FooterPortraitUiControl through the
 * machine UI factory. CreateFooter wraps a footer scene in a PortraitFooter controller, wired to
 * the autospin setting and the event aggregator of the load context.
 */
using ZALVETIA.Machines.Slot.Footer;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer;
using Slots.Common.SlotUi.Footer.Portrait;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    internal class PortraitFooterComponent : FooterWithTotalWinComponent
    {
        public PortraitFooterComponent()
        {
        }

        public PortraitFooterComponent(IEventAggregator eventAggregator, IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker, IGameSession gameSession, IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper, IGraphicsSlotParams slotParams)
            : base(eventAggregator, controlFactory, faceliftFeatureChecker, gameSession, featuresChecker, skinableUnitKeeper, slotParams)
        {
        }

        protected override ISlotFooter CreateFooterScene()
        {
            return MachineEnvironment.UiFactory.CreateAndInitialize<FooterPortraitUiControl>();
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            // As a side effect, the shared slot params are set to the big-buttons footer type, so
            // anything that reads MachineEnvironment.SlotParams afterwards sees it.
            MachineEnvironment.SlotParams.FooterType = FooterType.BigButtons;

            return Factory.PostConstructionFactory.Create<PortraitFooter, ISlotFooter>(
                () => new PortraitFooter(
                    context.ResponseWrapper.AutoSpinEnabled,
                    context.EventAggregator),
                footerScene);
        }
    }
}
