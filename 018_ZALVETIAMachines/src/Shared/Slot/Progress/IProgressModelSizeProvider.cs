namespace ZALVETIA.Machines.Shared.Slot.Progress
{
    /// <summary>The size a progress model starts with: the steps a bet's progress takes to fill it.</summary>
    public interface IProgressModelSizeProvider
    {
        int Size();
    }
}
