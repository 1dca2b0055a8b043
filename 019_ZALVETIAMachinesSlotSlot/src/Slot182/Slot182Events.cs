/*
 * Message that carries a bet-change callback for whoever handles it.
 */
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot182
{
    internal class Slot182Events
    {
        public class ChangeBet
        {
            public Action ChangeBetAction { get; set; }
        }
    }
}
