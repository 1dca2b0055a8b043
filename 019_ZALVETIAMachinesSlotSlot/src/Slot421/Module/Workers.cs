/*
 * Defines a set of public string constants, one per field, whose values each spell out their own
 * field name, letting other code use these names through compile-time constants instead of
 * repeated literals.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Module
{
    /// <summary>
    /// With no access modifier the class is internal to its assembly, and since it holds only const
    /// fields and no instance state, an instance carries nothing beyond these static values.
    /// </summary>
    class Workers
    {
        /// <summary>
        /// Each value matches its field name exactly; C# copies const values into the code that
        /// uses them at compile time, so changing a value takes effect elsewhere only after every
        /// referencing assembly is rebuilt.
        /// </summary>
        public const string SlotStart = "SlotStart";
        public const string SlotStartCompositeWorker = "SlotStartCompositeWorker";
        public const string FsSlotStart = "FsSlotStart";
        public const string FsSlotStartCompositeWorker = "FsSlotStartCompositeWorker";
        public const string WinLinesAnimationWorker = "WinLinesAnimationWorker";
        public const string ScatterWinLinesWorker = "ScatterWinLinesWorker";
        public const string ScatterTriggerAnimationWorker = "ScatterTriggerAnimationWorker";
        public const string StopToRegularSpin = "StopToRegularSpin";
        public const string SlotStop = "SlotStop";
        public const string RegularSpinToIdle = "RegularSpinToIdle";
        public const string UpdateFooterWorker = "UpdateFooterWorker";
        public const string StopToScatterWorker = "StopToScatterWorker";
        public const string BonusToScatterWorker = "BonusToScatterWorker";
        /// <summary>
        /// Many names come as a plain form and a CompositeWorker form, such as this one and the
        /// next; they are distinct strings, so comparing one against the other never matches.
        /// </summary>
        public const string BeginFreeSpinsWorker = "BeginFreeSpinsWorker";
        public const string BeginFreeSpinsCompositeWorker = "BeginFreeSpinsCompositeWorker";
        public const string FreeSpinRecoveryWorker = "FreeSpinRecoveryWorker";
        public const string FreeSpinCompositeRecoveryWorker = "FreeSpinCompositeRecoveryWorker";
        public const string StopToFreeSpinsCompositeWorker = "StopToFreeSpinsCompositeWorker";
        public const string EndFreeSpinsCompositeWorker = "EndFreeSpinsCompositeWorker";
        public const string BonusToEndFreeSpinsCompositeWorker = "BonusToEndFreeSpinsCompositeWorker";
        public const string FreeSpinsEndWorker = "FreeSpinsEndWorker";
        public const string ExtraFreeSpinsCounterWorker = "ExtraFreeSpinsCounterWorker";
        public const string BonusCompositeWorker = "BonusCompositeWorker";
        public const string BonusWorker = "BonusWorker";
        public const string BonusRecovery = "BonusRecovery";
        public const string BonusRecoveryCompositeWorker = "BonusRecoveryCompositeWorker";
        public const string ShowWheelStartPopup = "ShowWheelStartPopup";
        public const string ShowWheelEndPopup = "ShowWheelEndPopup";
        public const string ScatterIconsWorker = "ScatterIconsWorker";
        public const string BonusToFreeSpinsWorker = "BonusToFreeSpinsWorker";
        public const string BonusToIdleCompositeWorker = "BonusToIdleCompositeWorker";
        public const string NudgingWorker = "NudgingWorker";
        public const string UpdateFeaturesWithBetWorker = "UpdateFeaturesWithBetWorker";
        /// <summary>
        /// These two differ only by the word Static, so string comparisons treat them as unrelated
        /// values.
        /// </summary>
        public const string SuperFreeSpinsMeterWorker = "SuperFreeSpinsMeterWorker";
        public const string SuperFreeSpinsMeterStaticWorker = "SuperFreeSpinsMeterStaticWorker";
    }
}
