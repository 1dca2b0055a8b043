namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// The average bet the server keeps for the player.
    /// </summary>
    public class AverageBetInfoModel
    {
        public double AverageBet { get; set; }
    }
}
