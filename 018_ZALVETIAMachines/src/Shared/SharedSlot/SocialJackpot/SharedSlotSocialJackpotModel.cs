namespace ZALVETIA.Machines.Shared.SharedSlot.SocialJackpot
{
    /// <summary>The social jackpot of a shared slot as its ticker shows it: the machine it belongs to and its amount.</summary>
    public class SharedSlotSocialJackpotModel
    {
        public int MachineId { get; set; }

        public double Amount { get; set; }
    }
}
