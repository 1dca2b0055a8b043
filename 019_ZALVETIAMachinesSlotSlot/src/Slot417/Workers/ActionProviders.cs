/*
 * Holds the string keys for the regular slot's start and stop action providers.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.Workers;

internal class ActionProviders
{
    public const string RegularSlotStartActionProvider = "RegularSlotStartActionProvider";
    public const string RegularSlotStopActionProvider = "RegularSlotStopActionProvider";
}
