/*
 * Adapts the inherited jackpot component: free-spins button setup and the free-spins-started
 * handler become no-ops, and jackpot animations always start with counting suppressed.
 */
using ZALVETIA.Machines.Slot.Slot.Slot125.Jackpot;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot200 {
	internal class Slot200JackpotComponent : Slot125JackpotComponent {
		public Slot200JackpotComponent (int jackpotsCount, IJackpotConfig slotConfig) : base (jackpotsCount, slotConfig) { }

		protected override void InitializeFreeSpinsButtons () { }
		protected override void OnFreeSpinsStarted (int count) { }

		protected override void StartJackpotsAnimations (bool doNotCount = false) {
			// The caller's doNotCount argument is ignored; true is passed on every call.
			base.StartJackpotsAnimations (true);
		}
	}
}
