namespace Slots.Common.API.Model.Machine
{
    /// <summary>What a wheel's sector (or a mini game's prize) pays, as the server names it.</summary>
    public enum PrizeType
    {
        Undefined,
        WinCoins,
        Multiplyer,
        Jackpot,
        /// <summary>Coins times the bet (a wheel feature's prize; Cash is its other name).</summary>
        Coins,
        FreeSpins,
        Cash = Coins,
        /// <summary>A multiplier (222's wheel's sectors name it so).</summary>
        Multiplier = Multiplyer
    }
}
