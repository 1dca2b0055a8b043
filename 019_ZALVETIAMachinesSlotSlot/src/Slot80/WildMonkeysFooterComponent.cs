/*
 * Footer component that creates a WildMonkeysFooter through the post-construction factory with the
 * footer scene, and keeps it in a field as well as returning it to the base class.
 */
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.SlotUi.Footer;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysFooterComponent : FooterWithGameStateMachine
    {
        private WildMonkeysFooter _wildMonkeysFooter;
        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            _wildMonkeysFooter = PostConstructionFactory.Create<WildMonkeysFooter, ISlotFooter>(
                () => new WildMonkeysFooter(context.ResponseWrapper.AutoSpinEnabled, context.EventAggregator), footerScene);
            return _wildMonkeysFooter;
        }
    }
}
