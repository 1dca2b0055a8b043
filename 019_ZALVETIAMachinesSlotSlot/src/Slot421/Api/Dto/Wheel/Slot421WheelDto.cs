/*
 * A wheel's start state plus the won wedge id and the selection id.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel
{
    public class Slot421WheelDto
    {
        public Slot421WheelStartDto Wheel { get; set; }
        public int WonWedgeId { get; set; }
        public int SelectionId { get; set; }
    }
}
