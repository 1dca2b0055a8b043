/*
 * Describes one wheel entry, linking its Id to a named jackpot, an icon id and a multiplier id.
 */
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Model.Wheel
{
    public class Slot451WheelJackpotItemModel
    {
        public int Id { get; set; }
        public NamedJackpot JackpotId { get; set; }
        public int IconId { get; set; }
        public int MultiplierId { get; set; }
    }
}
