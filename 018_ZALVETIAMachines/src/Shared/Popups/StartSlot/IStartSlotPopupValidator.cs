namespace ZALVETIA.Machines.Shared.Popups.StartSlot
{
    /// <summary>Whether the slot's start popup shows as the slot starts (a machine registers its own).</summary>
    public interface IStartSlotPopupValidator
    {
        bool IsValid();
    }
}
