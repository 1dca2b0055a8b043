/*
 * String keys for workers; each constant's value is the same text as its name, so a key reads the
 * same in code and in logs.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot414.Module
{
    /// <summary>
    /// These are const, so their values are compiled into each calling assembly, and a changed
    /// value needs those assemblies rebuilt.
    /// </summary>
    public static class Workers
    {
        public const string SlotStop = "SlotStop";
        public const string SlotStart = "SlotStart";
        public const string WinLinesAnimationWorker = "WinLinesAnimationWorker";
        public const string BeginFreeSpinsWorker = "BeginFreeSpinsWorker";
        public const string FreeSpinsEndWorker = "FreeSpinsEndWorker";
        public const string FreeSpinRecoveryWorker = "FreeSpinRecoveryWorker";
        public const string EndFreeSpinsCompositeWorker = "EndFreeSpinsCompositeWorker";
        public const string BeginFreeSpinsCompositeWorker = "BeginFreeSpinsCompositeWorker";
        public const string ProgressionWorker = "ProgressionWorker";
        public const string ProgressionWinlineWorker = "ProgressionWinlineWorker";
        public const string ProgressionRestoreWorker = "ProgressionRestoreWorker";
    }
}
