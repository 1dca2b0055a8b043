namespace ZALVETIA.Machines.Shared.Slot.Progress
{
    /// <summary>
    /// The progress kept for each bet, as the server last told it.
    /// </summary>
    public interface IProgressByBetDataProvider
    {
        ProgressByBetModel GetData();
    }
}
