/*
 * Data object holding an integer From value and an integer To value.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Coins
{
    public class Slot450CoinReplacementInfo
    {
        public int From { get; set; }

        public int To { get; set; }
    }
}
