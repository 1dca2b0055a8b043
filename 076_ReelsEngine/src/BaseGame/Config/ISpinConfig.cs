namespace ReelsEngine.BaseGame.Config {
    /// <summary>
    /// Spin timing and effect settings. Units of the int delays and durations are not fixed by this
    /// contract, so implementations must agree on them.
    /// </summary>
    public interface ISpinConfig {
        int[] InitialIcons { get; }
        int[][] SpinedReels { get; }
        int SpinSpeed { get; }
        bool UseAnticipation { get; }
        int[] Directions { get; }
        int AccelerationDuration { get; }
        int SpinStartDelay { get; }
        int SpinStopDelay { get; }
        int ContinueDuration { get; }
        int NoWinDelay { get; }
        /// <summary>The shorter wait after an auto spin that wins nothing (the MAAS machines take the smaller of the two).</summary>
        int AutoSpinsSmallDelay { get; }
        float BlinkDuration { get; }
        int BlinkIterations { get; }
        int[] SymbolReels { get; }
        float ScaleEffectDelta { get; }
        float ScaleEffectFreezeCoef { get; }
    }
}
