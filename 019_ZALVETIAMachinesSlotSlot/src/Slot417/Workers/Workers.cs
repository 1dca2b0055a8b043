/*
 * String keys naming this machine's workers, where each constant's value is identical to its own
 * identifier. Anything that looks these up by string must match the text exactly, including
 * SlotImmediatelyStop, which is the one key without the Worker suffix. The keys cover starting,
 * stopping and recovery of regular spins and free spins, along with win lines, the footer,
 * first-time experience, dimming and tape replacement.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.Workers;

internal class Workers
{
    public const string SlotStartWorker = "SlotStartWorker";
    public const string SlotStopWorker = "SlotStopWorker";
    public const string WinLinesWorker = "WinLinesWorker";
    public const string CompositeRegularSpinToIdleWorker = "CompositeRegularSpinToIdleWorker";
    public const string UpdateFooterWorker = "UpdateFooterWorker";
    public const string CompositeSlotStopWorker = "CompositeSlotStopWorker";
    public const string BeginFreeSpinsCompositeWorker = "BeginFreeSpinsCompositeWorker";
    public const string CompositeStopToScatterWorker = "CompositeStopToScatterWorker";
    public const string SlotImmediatelyStop = "SlotImmediatelyStop";
    public const string FirstTimeUserExperienceWorker = "FirstTimeUserExperienceWorker";
    public const string CompositeSlotInitToIdleWorker = "CompositeSlotInitToIdleWorker";
    public const string CompositeFreeSpinSlotStartWorker = "CompositeFreeSpinSlotStartWorker";
    public const string BeginFreeSpinsWorker = "BeginFreeSpinsWorker";
    public const string FreeSpinRecoveryWorker = "FreeSpinRecoveryWorker";
    public const string CompositeFreeSpinRecoveryWorker = "CompositeFreeSpinRecoveryWorker";
    public const string CompositeStopToFreeSpinWorker = "CompositeStopToFreeSpinWorker";
    public const string EndOfFreeSpinsCompositeWorker = "EndOfFreeSpinsCompositeWorker";
    public const string EndFreeSpinsWorker = "EndFreeSpinsWorker";
    public const string AfterSlotStopDimInactiveLandedIconsWorker = "AfterSlotStopDimInactiveLandedIconsWorker";
    public const string MultiEngineTopTapesReplacerWorker = "MultiEngineTopTapesReplacerWorker";
}
