/*
 * Wraps the travelling frame scene object and exposes its show, static, upgrade and hide
 * animations by name, so callers can sequence a frame's appearance, upgrade and removal. It also
 * provides the node and position members required by IMovableIcon.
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
	[SlotResource("slot/sticky/frame.travel.object")]
	[NotUniquePerMoment(25)]
	public class Slot450FrameUpgradeUiControl : UiControl, IMovableIcon
	{
		private ControlNode _sceneNode;
		public AbstractNode Node => this;
		public Point CurrentPosition { get; set; }

		public Slot450FrameUpgradeUiControl(AbstractNode rootNode) : base(rootNode)
		{
		}

		protected override void InitializeComponents()
		{
			base.InitializeComponents();

			// Every animation accessor except Empty dereferences this field, so it must be a
			// ControlNode by the time they are called.
			_sceneNode = _sceneObject as ControlNode;
		}

		public AbstractIntervalAction Upgrade() => _sceneNode.GetAnimation("frame_upgrade");
		/// <summary>
		/// A zero-duration action that is independent of the scene node, usable wherever an
		/// interval action is required but nothing should play.
		/// </summary>
		public AbstractIntervalAction Empty() => new EmptyIntervalAction(0f);

		public AbstractIntervalAction Show() => _sceneNode.GetAnimation("frame_show");
		public AbstractIntervalAction Static() => _sceneNode.GetAnimation("frame_static");
		public AbstractIntervalAction Hide() => _sceneNode.GetAnimation("frame_hide");
	}
}
