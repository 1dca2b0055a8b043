/*
 * Footer whose reel-stop handling defers to the base footer, except while the magic show utilities
 * report a cloning run.
 */
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot83 {
    class MagicShowFooterComponent : FooterWithGameStateMachine<FooterWithoutLines> {
        readonly MagicShowUtils _utils;

        public MagicShowFooterComponent() {
            _utils = MagicShowUtils.Create();
        }

        public override void Handle(Events.ReelsEvents.Stop message) {
            // Stop events that arrive during cloning are ignored here.
            if (!_utils.IsRunCloning) {
                base.Handle(message);
            }
        }
    }
}
