namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// A route's model with its win in coins.
    /// </summary>
    public interface IWinAmountResponse
    {
        long WinAmount { get; }
    }
}
