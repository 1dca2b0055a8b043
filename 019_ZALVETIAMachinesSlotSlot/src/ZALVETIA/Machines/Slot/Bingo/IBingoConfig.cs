namespace ZALVETIA.Machines.Slot.Bingo
{
    /// <summary>The timings (milliseconds) and win line delays of a bingo machine's feature.</summary>
    public interface IBingoConfig
    {
        int BingoFlyDuration { get; }

        int BonusFlyDuration { get; }

        int SurprizeMonkeyWaitDuration { get; }

        int BingoDelayBeforePlayWinLine { get; }

        int BingoWinLineDuration { get; }

        int BingoWinLineDelayDuration { get; }

        /// <summary>One flag a win line: whether it waits the win line delay.</summary>
        bool[] BingoWinLineDelayStates { get; }

        int BingoInstantPlayAmount { get; }

        int BingoInstantPlayDelay { get; }
    }
}
