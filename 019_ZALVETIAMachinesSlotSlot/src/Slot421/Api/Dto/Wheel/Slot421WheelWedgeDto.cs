/*
 * One wedge of a wheel: an integer id and its prize.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel
{
    public class Slot421WheelWedgeDto
    {
        public int WedgeId { get; set; }
        public Slot421WheelPrizeDto Prize { get; set; }
    }
}
