/*
 * A multiplier value placed at a position given as a string.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Multiplier
{
    public class Slot409MultiplierDto
    {
        public string Position { get; set; }
        public int Value { get; set; }
    }
}
