/*
 * String constants naming workers, each value equal to its constant name, grouped into slot start
 * and stop, win line and scatter handling, free spin stop, top tape replacement, and bonus play
 * and restore.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module
{
    // ReSharper disable once ClassNeverInstantiated.Global
    // ReSharper disable once InconsistentNaming
    internal class Workers
    {
        public const string CompositeSlotStop = "CompositeSlotStop";
        public const string SlotStart = "SlotStart";
        public const string SlotStop = "SlotStop";

        public const string CompositeScatterWorker = "CompositeScatterWorker";
        public const string WinLinesWorker = "WinLinesWorker";
        public const string RegularSpinToIdleWorker = "RegularSpinToIdleWorker";
        public const string UpdateFooterWorker = "UpdateFooterWorker";

        public const string ScatterAnimationWorker = "ScatterAnimationWorker";

        public const string CompositeFreeSpinSlotStop = "CompositeFreeSpinSlotStop";

        public const string MultiEngineTopTapesReplacerWorker = "MultiEngineTopTapesReplacerWorker";

        public const string PlayBonusWorker = "PlayBonusWorker";
        public const string CompositePlayBonusWorker = "CompositePlayBonusWorker";
        /// <summary>
        /// Every value here is distinct, so no key stands in for another worker.
        /// </summary>
        public const string CompositeRestoreBonusWorker = "CompositeRestoreBonusWorker";
    }
}
