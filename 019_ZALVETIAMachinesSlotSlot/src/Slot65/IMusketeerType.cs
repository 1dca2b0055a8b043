/*
 * Declares one method that reports an implementer's MusketeerType.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    public interface IMusketeerType
    {
        MusketeerType GetMusketeerType();
    }
}
