/*
 * Pay table entry with lowercase members: id, name and a list of prize values.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame
{
    public class Slot424PaytableItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<double> prizes { get; set; }
    }
}
