/*
 * Wraps the scene object loaded from the sticky frame icon resource and exposes its "anim" and
 * "default" animations as interval actions. It also provides the node and current position
 * required by IMovableIcon.
 */
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.UI
{
	[SlotResource("slot/sticky/frame_icon.object")]
	[NotUniquePerMoment(25)]
	public class Slot450FrameIconUiControl : UiControl, IMovableIcon
	{
		private ControlNode _sceneNode;
		public AbstractNode Node => this;
		public Point CurrentPosition { get; set; }

		public Slot450FrameIconUiControl(AbstractNode rootNode) : base(rootNode)
		{
		}

		protected override void InitializeComponents()
		{
			base.InitializeComponents();

			// Anim and Default dereference this field, so they need InitializeComponents to have
			// run on a scene object that is a ControlNode.
			_sceneNode = _sceneObject as ControlNode;
		}

		/// <summary>
		/// Each call looks the animation up by name on the scene node.
		/// </summary>
		public AbstractIntervalAction Anim() => _sceneNode.GetAnimation("anim");
		
		public AbstractIntervalAction Default() => _sceneNode.GetAnimation("default");
	}
}
