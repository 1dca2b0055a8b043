/*
 * A UI control built from a per-icon respin scene resource that tracks its reel and line and
 * exposes its "anim" and "anticipation" scene events as waitable interval actions.
 */
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard.DanceBoardFeatures
{
	[DynamicSlotResource("respins/icon_{0}/scene.object")]
	[NotUniquePerMoment(15)]
	public class Slot212OverlayIcon : Slots.Common.Screen.UiControl
	{
		public bool IsNew { get; set; } = true;
		public int Reel { get; set; }
		public int Line { get; set; }
		/// <summary>
		/// True whenever the icon is attached to a parent node.
		/// </summary>
		public bool IsSticked => Parent != null;

		public Slot212OverlayIcon(AbstractNode rootNode) : base(rootNode)
		{
		}

		public AbstractIntervalAction GetAnimAction()
		{
			return _sceneObject.PostStateMachineEventAndWait("anim");
		}

		public AbstractIntervalAction GetLandingAction()
		{
			return _sceneObject.PostStateMachineEventAndWait("anticipation");
		}
	}
}
