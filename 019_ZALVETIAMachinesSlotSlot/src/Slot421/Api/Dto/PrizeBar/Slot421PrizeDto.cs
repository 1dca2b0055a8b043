/*
 * One prize on a belt: a type string, a double multiplier and its position.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar
{
    public class Slot421PrizeDto
    {
        public string PrizeType { get; set; }
        public double Multiplier { get; set; }
        public int Position { get; set; }
    }
}
