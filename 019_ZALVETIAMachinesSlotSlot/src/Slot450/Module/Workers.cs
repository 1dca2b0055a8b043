/*
 * Collects string keys for this slot's workers. Each key is defined with nameof, so its value is
 * exactly its identifier: SlotStart holds the text SlotStart. The class has only these constants
 * and no behaviour.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    /// <summary>
    /// Member names in a class must be unique, so every value here is distinct. Renaming an
    /// identifier also changes the string it holds, so any place that matches on the old text must
    /// change with it.
    /// </summary>
    internal class Workers
    {
        public const string BonusCompositeWorker = nameof(BonusCompositeWorker);
        public const string BonusRecovery = nameof(BonusRecovery);
        public const string BonusRecoveryCompositeWorker = nameof(BonusRecoveryCompositeWorker);
        public const string BonusWorker = nameof(BonusWorker);
        public const string CharacterWinWheelWorker = nameof(CharacterWinWheelWorker);
        public const string CoinsWorker = nameof(CoinsWorker);
        public const string CompositeScatterWorker = nameof(CompositeScatterWorker);
        /// <summary>
        /// CompositeFreeSpinSlotStop and CompositeSlotStopFreeSpin differ only in word order but
        /// are separate keys with different values.
        /// </summary>
        public const string CompositeFreeSpinSlotStop = nameof(CompositeFreeSpinSlotStop);
        public const string CompositeSlotStop = nameof(CompositeSlotStop);
        public const string CompositeSlotStopFreeSpin = nameof(CompositeSlotStopFreeSpin);
        public const string CompositeEndOfFreeSpin = nameof(CompositeEndOfFreeSpin);
        public const string FramesInitWorker = nameof(FramesInitWorker);
        public const string FramesUpdateWorker = nameof(FramesUpdateWorker);
        public const string FreeSpinEndWorker = nameof(FreeSpinEndWorker);
        public const string FreeSpinFramesInitWorker = nameof(FreeSpinFramesInitWorker);
        public const string FreeSpinFramesUpdateWorker = nameof(FreeSpinFramesUpdateWorker);
        public const string FreeSpinsRecoveryWorker = nameof(FreeSpinsRecoveryWorker);
        public const string MultiEngineTopTapesReplacerWorker = nameof(MultiEngineTopTapesReplacerWorker);
        public const string RegularSpinToIdleWorker = nameof(RegularSpinToIdleWorker);
        public const string ResetFramesWorker = nameof(ResetFramesWorker);
        public const string ScatterAnimationWorker = nameof(ScatterAnimationWorker);
        public const string ShowWheelEndPopup = nameof(ShowWheelEndPopup);
        public const string ShowWheelStartPopup = nameof(ShowWheelStartPopup);
        public const string SlotInitWorker = nameof(SlotInitWorker);
        public const string SlotStart = nameof(SlotStart);
        public const string SlotStop = nameof(SlotStop);
        public const string UpdateFooterWorker = nameof(UpdateFooterWorker);
        public const string WinLinesWorker = nameof(WinLinesWorker);
        /// <summary>
        /// These entries sit outside the alphabetical run above; the order of constants has no
        /// effect on their values, so new keys can go anywhere.
        /// </summary>
        public const string SuperWheelMeterInitWorker = nameof(SuperWheelMeterInitWorker);
        public const string SuperWheelMeterUpdateWorker = nameof(SuperWheelMeterUpdateWorker);
        public const string DisableFastSpinButtonWorker = nameof(DisableFastSpinButtonWorker);
        public const string EnableFastSpinButtonWorker = nameof(EnableFastSpinButtonWorker);
    }
}
