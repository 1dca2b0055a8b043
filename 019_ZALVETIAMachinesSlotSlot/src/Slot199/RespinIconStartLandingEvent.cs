/*
 * Declares an empty public class with no members, so only its type can carry meaning.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot199
{
    public class RespinIconStartLandingEvent
    {
    }
}
