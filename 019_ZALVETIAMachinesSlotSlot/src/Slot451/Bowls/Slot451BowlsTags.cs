/*
 * String tag constants for bowls; only the multiplier key is defined.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Bowls
{
    public class Slot451BowlsTags
    {
       public const string Multiplier = "multiplier";
    }
}
