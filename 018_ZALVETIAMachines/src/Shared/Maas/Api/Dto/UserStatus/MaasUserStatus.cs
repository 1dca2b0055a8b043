namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus
{
    /// <summary>
    /// The player's balance after a route's answer.
    /// </summary>
    public class MaasUserStatus
    {
        public long BalanceInCoins { get; set; }
    }
}
