/*
 * Wraps the wheel's accumulated win as a single long value.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel
{
    public class Slot421WheelAccumulatedWinDto
    {
        public long Value { get; set;}
    }
}
