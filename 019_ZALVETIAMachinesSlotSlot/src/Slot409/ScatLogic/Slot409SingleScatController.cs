/*
 * Maps each flat grid position to a scatter item node under a named holder in the slot scene, and
 * triggers that item's colour animation.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic
{
    public class Slot409SingleScatController
    {
        private readonly IDictionary<int, Lazy<ControlNode>> _itemByPosition = new Dictionary<int, Lazy<ControlNode>>();

        public Slot409SingleScatController(string holderName, Slot409ParamsConfig config, ISlotSceneProvider slotSceneProvider)
        {
            // The holder and each item are looked up lazily on first use, so construction can
            // happen before the scene exists, and each lookup runs once.
            var holder = new Lazy<ControlNode>(() => slotSceneProvider.SlotScene.FindById<ControlNode>(holderName));
            // Creates LineCount * ReelCount entries; for example, 3 lines by 5 reels gives item_0
            // to item_14. A position outside that range throws KeyNotFoundException.
            for (var i = 0; i < config.LineCount * config.ReelCount; i++)
            {
                // Copied per iteration so each lambda captures its own index instead of the shared
                // loop variable.
                var position = i;
                _itemByPosition[i] =
                    new Lazy<ControlNode>(() => holder.Value.FindById<ControlNode>($"item_{position}"));
            }
        }

        public void Fly(int position, string color)
        {
            _itemByPosition[position].Value.PostStateMachineEvent(color);
        }

        public AbstractIntervalAction GetFlyAction(int position, string color)
        {
            // Same event as Fly, but returned as an interval action that waits on the posted
            // event, so it can sit in a sequence or parallel set.
            return _itemByPosition[position].Value.PostStateMachineEventAndWait(color);
        }
    }
}
