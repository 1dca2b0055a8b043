namespace Slots.Common.API.Model.Machine
{
    /// <summary>What a wheel's sector (or a mini game's prize) pays, as the server names it.</summary>
    public enum PrizeType
    {
        Undefined,
        WinCoins,
        Multiplyer,
        Jackpot
    }
}
