/*
 * Holds string keys for Slot421 action providers: one regular-stop provider and two spin-start
 * actions.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Module
{
    internal class ActionProviders
    {
        public const string RegularStopActionProvider = "RegularStopActionProvider";
        
        public const string StartRegularSpin = nameof(StartRegularSpin);
        public const string StartFreeSpin = nameof(StartFreeSpin);
    }
}
