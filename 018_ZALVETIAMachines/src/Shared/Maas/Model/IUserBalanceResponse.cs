namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// A route's model with the player's balance after it.
    /// </summary>
    public interface IUserBalanceResponse
    {
        long BalanceInCoins { get; }
    }
}
