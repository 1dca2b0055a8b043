namespace ZALVETIA.Machines.Slot.Slot.Slot451.Worker.Action
{
    /// <summary>
    /// Container for action providers id's.
    /// </summary>
    internal class ActionProviders
    {
        /// <summary>
        /// These values act as keys, so renaming one breaks any lookup made by that string.
        /// </summary>
        public const string StopRegularSpin  = "StopRegularSpin";
        public const string StartRegularSpin = "StartRegularSpin";
        public const string SingleSlot       = "SingleSlot";
    }
}
