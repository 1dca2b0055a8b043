/*
 * Pay-table data: a list under ScatIcons, each entry pairing an icon id with an integer value.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.CashIcon
{
    public class Slot409PayTable
    {
        public List<Slot409PayTableItem> ScatIcons { get; set; }
    }
    
    public class Slot409PayTableItem
    {
        public int IconId { get; set; }
        public int Value { get; set; }
    }
}
