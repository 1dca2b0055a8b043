/*
 * Pay table and jackpot wheel DTOs: a named pay table entry with a list of double prizes, and a
 * wheel wrapper over items that link a jackpot id to icon and multiplier ids.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame
{
    public class Slot451PaytableItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<double> prizes { get; set; }
    }
   
    public class Slot451WheelJackpotDto
    {
        public IList<Slot451WheelJackpotItemDto> JackpotWheelItems { get; set; }
    }
    
    public class Slot451WheelJackpotItemDto
    {
        public int Id { get; set; }
        public string JackpotId { get; set; }
        public int IconId { get; set; }
        public int MultiplierId { get; set; }
    }
}
