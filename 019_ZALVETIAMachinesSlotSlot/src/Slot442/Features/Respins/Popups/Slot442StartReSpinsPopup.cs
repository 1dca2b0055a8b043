/*
 * Start-respins popup with no behavior beyond its base; the {0} in its resource path lines up with
 * the respin mode value the controller passes when it creates the popup.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Popups
{
	using ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.SingleStructure.Start;
	using Evtero;
	using Evtero.Scene.V3;
	using Slots.Common.Scene.Resources.Slot;

	[DynamicSlotResource("slot/popups/re_spins/start_{0}.object")]
	public class Slot442StartReSpinsPopup: StartReSpinsPopup
	{
		/// <inheritdoc />
		public Slot442StartReSpinsPopup(ContainerNode node) : base(node) {}
	}
}
