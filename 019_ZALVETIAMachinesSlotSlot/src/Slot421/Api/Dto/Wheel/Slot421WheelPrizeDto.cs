/*
 * A wedge prize: a type string and a double value.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel
{
    public class Slot421WheelPrizeDto
    {
        public string PrizeType { get; set; }
        public double Value { get; set; }
    }
}
