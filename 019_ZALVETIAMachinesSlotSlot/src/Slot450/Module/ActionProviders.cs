/*
 * Holds action keys as strings, each equal to its own constant name.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    internal class ActionProviders
    {
        public const string StartRegularSpin = nameof(StartRegularSpin);
        public const string StopRegularSpin = nameof(StopRegularSpin);
    }
}
