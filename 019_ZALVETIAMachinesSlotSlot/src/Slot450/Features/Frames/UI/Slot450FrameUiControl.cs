/*
 * Drives the sticky frame scene object by posting level-specific events to its state machine,
 * rather than returning animations, so callers get nothing to await. It also provides the node and
 * position members required by IMovableIcon.
 */
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.UI
{
	[SlotResource("slot/sticky/frame.object")]
	[NotUniquePerMoment(25)]
	public class Slot450FrameUiControl : UiControl, IMovableIcon
	{
		private ControlNode _sceneNode;
		public AbstractNode Node => this;
		public Point CurrentPosition { get; set; }

		public Slot450FrameUiControl(AbstractNode rootNode) : base(rootNode)
		{
		}

		protected override void InitializeComponents()
		{
			base.InitializeComponents();

			_sceneNode = _sceneObject as ControlNode;
		}

		public void Static(int level)
		{
			// Example: level 2 posts "level_2_static", so each level needs a matching event in the
			// scene's state machine.
			_sceneNode.PostStateMachineEvent($@"level_{level}_static");
		}

		public void Upgrade(int level)
		{
			// Example: level 3 posts "level_3_upgrade".
			_sceneNode.PostStateMachineEvent($@"level_{level}_upgrade");
		}
	}
}
