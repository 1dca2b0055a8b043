/*
 * Settable fire ball settings read from the main config's "FireBallConfig" section; missing
 * integers stay 0.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Configs
{
    public class Slot421FireBallConfig
    {
        public string FireBallId { get; set; }
        public string FireBallAnimationId { get; set; }
        public string IconsHolderName { get; set; }
        public int CartAwardDelay { get; set; }
        public int FireBallCount { get; set; }
    }
}
