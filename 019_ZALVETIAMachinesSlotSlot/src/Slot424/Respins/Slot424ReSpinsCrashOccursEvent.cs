/*
 * Carries no data. Publishing it makes Slot424EngineActivator log its latest re-spin activation
 * trace.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot424.Respins
{
    public class Slot424ReSpinsCrashOccursEvent
    {
    }
}
