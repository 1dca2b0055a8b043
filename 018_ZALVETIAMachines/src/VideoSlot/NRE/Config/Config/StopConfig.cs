namespace ZALVETIA.Machines.VideoSlot.NRE.Config.Config
{
    /// <summary>
    /// Stop effect config.
    /// </summary>
    public struct StopConfig
    {
        /// <summary>
        /// Delay before a reel stops, and the length of its bounce after stopping.
        /// </summary>
        public float stopDelay;

        public float bounceDuration;
    }
}
