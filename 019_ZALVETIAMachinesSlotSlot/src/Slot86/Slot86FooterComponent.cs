/*
 * Footer component for Slot86. Its CreateFooter override only delegates to the base
 * FooterComponent, so footer creation behaves exactly as in the base class for the given context
 * and footer scene.
 */
using Slots.Common;
using Slots.Common.SlotUi.Footer;
using Slots.Common.API.Model.Machine;

using ZALVETIA.Common.UI;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.Common;

using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Footer;

using Autofac;
using ContentSystem;
using Evtero.Utils;
using Evtero.Components;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot86 {
	public class Slot86FooterComponent : FooterComponent {
		protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene) {
			return base.CreateFooter(context, footerScene);
		}
	}
}
