namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>The kinds of win line animations a slot plays (the keys its animation providers are registered by).</summary>
    public enum WinLineActionType
    {
        Default,
        Regular,
        RegularSpinWin,
        FreeSpin,
        AutoSpin,
        Respins,
        Scatter,
        ScatterLine,
        Line,
        AllLines,
        AllLineBlink,
        ByLineWins,
        PayingLines,
        BaseGameNoWinLine,
        MultiEngine,
        Present,
        ThreeOfAKind
    }
}
