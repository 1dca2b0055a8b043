/*
 * UI control for one sticky multiplier icon, loaded from the multiplier scene resource. Its text
 * node shows the value with an "x" prefix. Show, highlight and default are posted as state machine
 * events on the control's node. Setting IconIndex also moves CurrentPosition, so the two stay in
 * step.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins
{
    
    [NotUniquePerMoment(50)]
    [SlotResource("game409/slot/sticky_icons/multiplier.object")]

    public class Slot409MultiplierUiControl : UiControl, IMovableIcon
    {
        private MultilineBitmapTextNode _multiplier_text;
        private ControlNode _node;
        
        public int MultiplierValue { get; set; }

        #region IMovableIcon

        public AbstractNode Node => this;
        public Point CurrentPosition { get; set; }
        
        private IconIndex _iconIndex;

        public IconIndex IconIndex
        {
            get => _iconIndex;
            
            set
            {
                _iconIndex = value;
                // Keeps CurrentPosition in sync with the index, so callers set only IconIndex.
                CurrentPosition = value.AsPoint();
            }
        }
        #endregion
        
        public Slot409MultiplierUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            // The node and text fields are filled here. Until this runs, SetMultiplierValue and
            // the state methods have no node to act on. The cast throws if the scene object is not
            // a ControlNode.
            _node = (ControlNode)_sceneObject;
            _multiplier_text = _node.FindById<MultilineBitmapTextNode>("multiplier_text");
        }

        public void SetMultiplierValue(int value)
        {
            MultiplierValue = value;
            // Example: SetMultiplierValue(3) stores 3 and shows "x3".
            _multiplier_text.TextRenderer.Text = $"x{value}";
        }

        public void Show()
        {
            _node.PostStateMachineEvent("show");
        }
        
        public Task HighlightAsync(CancellationToken token)
        {
            // Unlike Show and Default, this waits for the highlight event to complete.
            // WithCancellation lets the caller stop waiting when the token fires.
            return _node.PostStateMachineEventAsync("highlight", token).WithCancellation(token);
        }

        public void Default()
        {
            _node.PostStateMachineEvent("default");
        }
    }
}
