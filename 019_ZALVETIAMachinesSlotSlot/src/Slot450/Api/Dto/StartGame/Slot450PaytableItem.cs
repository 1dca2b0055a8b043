/*
 * Paytable entry with an id, a name and a list of prize values, all with lower-case member names.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.StartGame
{
    public class Slot450PaytableItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<double> prizes { get; set; }
    }
}
