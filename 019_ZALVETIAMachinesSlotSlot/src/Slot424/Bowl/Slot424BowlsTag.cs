/*
 * String keys naming the respin and instant-win bowls.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot424.Bowl
{
    public class Slot424BowlsTag
    {
        public const string ResSpinBowl = "ResSpinBowl";
        public const string InstantWinBowl = "InstantWinBowl";
    }
}
