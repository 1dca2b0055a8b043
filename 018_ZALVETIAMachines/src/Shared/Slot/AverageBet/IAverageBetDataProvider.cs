namespace ZALVETIA.Machines.Shared.Slot.AverageBet
{
    /// <summary>
    /// The player's average bet as the machine's server last told it.
    /// </summary>
    public interface IAverageBetDataProvider
    {
        double GetAverageBet();
    }
}
