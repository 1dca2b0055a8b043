/*
 * Reuses the Slot114Builder setup unchanged, adding no overrides of its own.
 */
namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot131Builder : Slot114Builder
    {
    }
}
