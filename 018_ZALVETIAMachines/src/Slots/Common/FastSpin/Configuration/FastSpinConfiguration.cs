namespace Slots.Common.FastSpin.Configuration
{
    /// <summary>How a slot plays its fast spins: the reels' speed-up, how long a win box shows and the idle animations' interval (ms).</summary>
    public class FastSpinConfiguration
    {
        public float SpinSpeedMultiplier { get; set; }

        public int WinBoxDisplayDuration { get; set; }

        public int IdleAnimationInterval { get; set; }
    }
}
