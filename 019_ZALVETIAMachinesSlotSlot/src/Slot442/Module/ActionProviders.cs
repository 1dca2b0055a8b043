namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    /// <summary>
    ///     Action providers.
    /// </summary>
    internal class ActionProviders
    {
        /// <summary>Defines the StopRegularSpin.</summary>
        public const string StopRegularSpin = nameof(StopRegularSpin);

        /// <summary>Defines the StartRegularSpin.</summary>
        public const string StartRegularSpin = nameof(StartRegularSpin);
    }
}
