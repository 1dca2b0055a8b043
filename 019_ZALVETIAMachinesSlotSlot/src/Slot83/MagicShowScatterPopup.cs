/*
 * Scatter popup that also drives a "girl" node. It finds the node when components initialise. When
 * the selected button is animated, it posts that button's Id as a state machine event to the girl
 * before running the base button animation.
 */
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V3;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    internal class MagicShowScatterPopup : ScatterGameSelectorPopup
    {
        private ControlNode _girl;

        public MagicShowScatterPopup(ContainerNode node) : base(node)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();

            _girl = _sceneObject.BfSearch<ControlNode>("girl");
        }

        protected override System.Threading.Tasks.Task AnimateSelectedButton()
        {
            var button = Buttons[SelectedButtonId];
            _girl.PostStateMachineEvent(button.Id);
            return base.AnimateSelectedButton();
        }
    }
}
