/*
 * Holds string ids for the Slot451 workers. Each constant's value equals its name, so code that
 * uses these constants and code that uses the plain strings refer to the same ids.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Worker
{
    /// <summary>
    /// Container for workers class id's.
    /// </summary>
    internal class Workers
    {
        /// <summary>
        /// Each value must stay unique, because two workers given the same string would share one
        /// id.
        /// </summary>
        public const string CompositeSlotStop                    = "CompositeSlotStop";
        public const string SlotStart                            = "SlotStart";
        public const string SlotStop                             = "SlotStop";
        public const string CompositeScatterWorker               = "CompositeScatterWorker";
        public const string WinLinesWorker                       = "WinLinesWorker";
        public const string RegularSpinToIdleWorker              = "RegularSpinToIdleWorker";
        public const string UpdateFooterWorker                   = "UpdateFooterWorker";
        public const string ScatterAnimationWorker               = "ScatterAnimationWorker";
        public const string CompositeFreeSpinSlotStop            = "CompositeFreeSpinSlotStop";
        public const string MultiEngineTopTapesReplacerWorker    = "MultiEngineTopTapesReplacerWorker";
        public const string PlayBonusWorker                      = "PlayBonusWorker";
        public const string CompositePlayBonusWorker             = "CompositePlayBonusWorker";
        public const string CompositeRestoreBonusWorker          = "CompositeRestoreBonusWorker";
    }
}
