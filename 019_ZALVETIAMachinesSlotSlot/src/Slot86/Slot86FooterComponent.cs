using Slots.Common;
using Slots.Common.Fsm;
using Slots.Common.GameDefinitionTemplate;
using Slots.Common.SlotUi.Footer;
using Slots.Common.TransitionBlockers;
using Slots.Common.API.Model.Machine;

using ZALVETIA.Common.UI.Scene;
using ZALVETIA.Common.UI;
using ReelsEngine.BaseGame;
using ReelsEngine.Factory;
using ZALVETIA.Machines.Slot.Common;
using ZALVETIA.Machines.Shared.StateMachine;

using ZALVETIA.Machines.Slot.Communications;
using ZALVETIA.Machines.Slot.Communications.Messages;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Common.SpinMachine;
using ZALVETIA.Machines.Slot.Meters;
using ZALVETIA.Common.Audio;

using Autofac;
using ContentSystem;
using ZALVETIA.Machines.Slot.Meters.Sounds;
using ZALVETIA.Machines.Slot.Common.Features;
using ZALVETIA.Machines.Shared.Meters;
using ZALVETIA.Machines.Shared.StateMachine.StateEventArgs;
using ZALVETIA.Machines.Shared.Features;
using Slots.Common.TransitionBlockers.TransitionBlockers;
using ZALVETIA.Machines.Slot.Slot.Slot85;
using ZALVETIA.Machines.Shared.Popup;
using ZALVETIA.Machines.Shared.Popup.AutoplayPopup;
using ZALVETIA.Machines.Slot.Presentation.Message;
using Evtero.Utils;
using ZALVETIA.Machines.Slot.Features;
using Evtero.Components.ObjectRendering;
using Evtero.Components;
using ZALVETIA.Machines.Slot.SlotCommon.SoundsRouter;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot86 {
	public class Slot86FooterComponent : FooterComponent {
		/// <summary>
		/// Adds no behaviour and returns the base footer unchanged, so this machine's bottom bar
		/// works the same as the shared one.
		/// </summary>
		protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene) {
			return base.CreateFooter(context, footerScene);
		}
	}
}
