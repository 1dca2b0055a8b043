/*
 * Enumerates musketeers; None is -1, so Athos, Porthos and Aramis take 0, 1 and 2.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    public enum MusketeerType
    {
        None = -1,
        Athos,
        Porthos,
        Aramis
    }
}
