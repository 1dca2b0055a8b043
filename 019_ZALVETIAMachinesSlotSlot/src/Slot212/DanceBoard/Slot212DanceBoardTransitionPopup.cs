/*
 * A transition popup in which setting FeatureId immediately posts show_{id} to its anim_prize and
 * discoball nodes.
 */
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources.Slot;
using static Evtero.Ext.GameComponentExtensions;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard
{
	[SlotResource("slot/popups/transition/scene.object")]
	public class Slot212DanceBoardTransitionPopup : PopupV3Layout<Unit>
	{
		private int _featureId;

		public int FeatureId
		{
			get { return _featureId; }
			set
			{
				_featureId = value;

				// For example, a value of 2 posts show_2, and setting the same value again posts
				// it again.
				var action = $"show_{_featureId}";
				Root["anim_prize"].PostStateMachineEvent(action);
				Root["discoball"].PostStateMachineEvent(action);
			}
		}

		public Slot212DanceBoardTransitionPopup(ContainerNode node) : base(node)
		{
		}
	}
}
