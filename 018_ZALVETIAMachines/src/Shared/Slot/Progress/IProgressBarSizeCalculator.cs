namespace ZALVETIA.Machines.Shared.Slot.Progress
{
    /// <summary>
    /// The size of a progress bar by bet: the size a bet's progress item holds, as an index of the sizes a machine allows.
    /// </summary>
    public interface IProgressBarSizeCalculator
    {
        int GetSize(int size);

        int CalculateSize();

        ProgressByBetItemModel ProgressByBetItemModel();
    }
}
