/*
 * Holds string constants whose values come from nameof, so each equals its own identifier; for
 * example, SlotStart is "SlotStart", and renaming a constant changes the string it carries.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    /// <summary>
    ///     Workers.
    /// </summary>
    internal class Workers
    {
        /// <summary>
        /// Values stay unique only while identifiers differ, since nameof copies the identifier and
        /// nothing else.
        /// </summary>
        public const string CompositeSlotStop = nameof(CompositeSlotStop);

        /// <summary>Defines the SlotStart.</summary>
        public const string SlotStart = nameof(SlotStart);

        /// <summary>Defines the SlotStop.</summary>
        public const string SlotStop = nameof(SlotStop);

        public const string CompositeScatterWorker = nameof(CompositeScatterWorker);

        public const string WinLinesWorker = nameof(WinLinesWorker);

        public const string RegularSpinToIdleWorker = nameof(RegularSpinToIdleWorker);

        public const string UpdateFooterWorker = nameof(UpdateFooterWorker);

        public const string CompositeFreeSpinSlotStop = nameof(CompositeFreeSpinSlotStop);

        public const string CompositeEndOfFreeSpinsWorker = nameof(CompositeEndOfFreeSpinsWorker);

        public const string EndOfFreeSpinsWorker = nameof(EndOfFreeSpinsWorker);

        public const string CollectAndFlyGemWorker = nameof(CollectAndFlyGemWorker);

        /// <summary>
        /// The four Trigger…Feature constants differ only in their names, and nameof keeps the full
        /// identifier, so each string is distinct.
        /// </summary>
        public const string TriggerFullReelWildsRandomFeatureWorker = nameof(TriggerFullReelWildsRandomFeatureWorker);

        public const string TriggerScatteredRandomWildsRandomFeatureWorker = nameof(TriggerScatteredRandomWildsRandomFeatureWorker);

        public const string TriggerLowIconReplacementRandomFeatureWorker = nameof(TriggerLowIconReplacementRandomFeatureWorker);

        public const string TriggerDoublePayingSymbolsFeatureWorker = nameof(TriggerDoublePayingSymbolsFeatureWorker);

        public const string ProgressionsRecoveryWorker = nameof(ProgressionsRecoveryWorker);

        public const string RandomFeatureCompositeWorker = nameof(RandomFeatureCompositeWorker);

        /// <summary>
        /// Holds "BeginFreeSpinsWorker"; any code matching on that literal must change along with a
        /// rename.
        /// </summary>
        public const string BeginFreeSpinsWorker = nameof(BeginFreeSpinsWorker);
    }
}
