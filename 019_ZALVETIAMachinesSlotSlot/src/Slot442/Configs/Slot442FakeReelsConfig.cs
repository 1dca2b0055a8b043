/*
 * Holds a paytable list for the fake reels, which starts out empty.
 */
using Slots.Common.API.Model.Machine;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Configs
{
    public class Slot442FakeReelsConfig
    {
        public List<PaytableItem> PayTable { get; set; } = new List<PaytableItem>();
    }
}
