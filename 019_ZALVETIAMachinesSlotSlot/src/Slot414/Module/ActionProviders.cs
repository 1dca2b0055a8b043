/*
 * Holds named string constants for two spin-start kinds and a regular-stop action provider.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot414.Module
{
    class ActionProviders
    {
        public const string RegularStopActionProvider = "RegularStopActionProvider";
        public const string StartRegularSpin = "StartRegularSpin";
        public const string StartFreeSpin = "StartFreeSpin";
    }
}
