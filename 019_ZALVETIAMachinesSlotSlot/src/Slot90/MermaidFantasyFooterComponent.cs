/*
 * Gives the game-state-machine footer a MermaidFantasyFooter, built through
 * PostConstructionFactory from the context's auto-spin flag and event aggregator, and keeps a
 * reference to it in a field.
 */
using Slots.Common.SlotUi.Footer;

using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasyFooterComponent : FooterWithGameStateMachine
    {
        private MermaidFantasyFooter _mermaidFantasyFooter;
        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            _mermaidFantasyFooter = PostConstructionFactory.Create<MermaidFantasyFooter, ISlotFooter>(() => new MermaidFantasyFooter(context.ResponseWrapper.AutoSpinEnabled, context.EventAggregator),   footerScene);
            return _mermaidFantasyFooter;
        }
    }
}
