/*
 * A root control node with the fixed Id "SlotRootObject". It raises Deinitialized before the
 * base's own deinitialization runs.
 */
using Evtero;
using Evtero.Scene.V3;
using System;

namespace ZALVETIA.Machines.Core
{
    public class SlotRootNode : ControlNode
    {
        public event Action Deinitialized;

        public SlotRootNode(Game game) : base(game, 0)
        {
            Id = "SlotRootObject";
        }

        protected override void OnDeinitialize()
        {
            Deinitialized?.Invoke();

            base.OnDeinitialize();
        }
    }
}
