/*
 * Maps a spin response to a BeerFest free spins type. Zero total free spins means None; otherwise
 * mode ids 0, 1 and 2 give Ordinary, Sticky and Cloning.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    internal class BeerFestUtils
    {
        public static BeerFestFreeSpinsType GetFreeSpinsType(SpinResponse response)
        {
            if (response.TotalFreeSpins == 0)
            {
                return BeerFestFreeSpinsType.None;
            }

            switch (response.freeSpinModeId)
            {
                case 0:
                    return BeerFestFreeSpinsType.Ordinary;
                case 1:
                    return BeerFestFreeSpinsType.Sticky;
                case 2:
                    return BeerFestFreeSpinsType.Cloning;
                // Any other mode id, including negative ones, also yields None.
                default:
                    return BeerFestFreeSpinsType.None;
            }
        }
    }
}
