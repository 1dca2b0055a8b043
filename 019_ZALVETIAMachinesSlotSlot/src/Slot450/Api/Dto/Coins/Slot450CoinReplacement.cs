/*
 * Data object pairing a position string with its coin replacement info.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Coins
{
    public class Slot450CoinReplacement
    {
        public string Position { get; set; }

        public Slot450CoinReplacementInfo Replacement { get; set; }
    }
}
