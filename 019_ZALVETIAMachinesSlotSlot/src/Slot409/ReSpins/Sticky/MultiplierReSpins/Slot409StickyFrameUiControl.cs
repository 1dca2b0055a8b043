/*
 * Scene control for a frame drawn over a sticky icon position during multiplier re-spins, loaded
 * from a fixed scene resource. It carries a multiplier value and a grid index, and it switches its
 * look by posting named state-machine events to its root node.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins
{
    [NotUniquePerMoment(50)]
    [SlotResource("game409/slot/sticky_icons/frame.object")]
    public class Slot409StickyFrameUiControl : UiControl, IMovableIcon
    {
        private ControlNode _node;

        private IconIndex _iconIndex;

        public int MultiplierValue { get; set; }

        public AbstractNode Node { get { return this; } }
        public Point CurrentPosition { get; set; }

        public IconIndex IconIndex
        {
            get { return _iconIndex; }
            // Assigning IconIndex also rewrites CurrentPosition, so the two always describe the
            // same cell.
            set
            {
                _iconIndex = value;
                CurrentPosition = value.AsPoint();
            }
        }

        public Slot409StickyFrameUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            // The scene object must be a ControlNode. Show and Default use this cached node, so
            // they need InitializeComponents to have run first.
            _node = (ControlNode)_sceneObject;
        }

        public void Show()
        {
            _node.PostStateMachineEvent("show");
        }

        public void Default()
        {
            _node.PostStateMachineEvent("default");
        }
    }
}
