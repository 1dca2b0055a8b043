/*
 * String constants naming the actions that start and stop a regular spin.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module
{
    internal class ActionProviders
    {
        public const string StopRegularSpin = "StopRegularSpin";
        public const string StartRegularSpin = "StartRegularSpin";
    }
}
