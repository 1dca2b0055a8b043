/*
 * Drives the free spins multiplier counter in the slot scene: it posts win, static and default
 * events to the counter's state machine and writes the multiplier text. Both nodes are looked up
 * lazily, so the scene only has to be ready on the first call, not at construction. The text node
 * lookup goes through the counter node, so it also forces the counter lookup.
 */
using System;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Multiplier
{
    public class Slot451FreeSpinsMultiplierController
    {
        private readonly Lazy<ControlNode> _multiplierUiControl;
        private readonly Lazy<BitmapTextNode> _textNode;

        public Slot451FreeSpinsMultiplierController(
            ISlotSceneProvider slotSceneProvider
        )
        {
            _multiplierUiControl = new Lazy<ControlNode>(
                () => slotSceneProvider.SlotScene.FindById<ControlNode>("multiplier_counter")
            );
            _textNode = new Lazy<BitmapTextNode>(
                () => _multiplierUiControl.Value.FindById<BitmapTextNode>("txt_multiplier")
            );
        }

        public void Win()
        {
            _multiplierUiControl.Value.PostStateMachineEvent("win");
        }

        public void SetMultiplier(string value)
        {
            // Appends an x suffix, so "3" shows as "3x". The value is written as given, with no
            // formatting.
            _textNode.Value.TextRenderer.Text = $"{value}x";
        }

        public void Static()
        {
            _multiplierUiControl.Value.PostStateMachineEvent("static");
        }

        public void Default()
        {
            _multiplierUiControl.Value.PostStateMachineEvent("default");
        }
    }
}
