/*
 * Integer delay settings around reel stops, jackpot popups and win animations, filled from the
 * "ReelStopConfig" JSON section. Unset values stay 0.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Configs
{
    public class Slot451ReelStopConfig
    {
        public int AfterJackpotPopupDelay { get; set; }
        public int AdditionalMultiplierJackpotPopupDelay { get; set; }
        public int DelayPerReelStop { get; set; }
        public int DelayPerReelStopFs { get; set; }
        public int LandingDelay { get; set; }
        public int IconWinAnimationDelay { get; set; }

        public int EmptyWinDelay { get; set; }
    }
}
