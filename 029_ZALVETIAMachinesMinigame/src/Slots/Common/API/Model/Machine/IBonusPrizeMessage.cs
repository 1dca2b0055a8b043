namespace Slots.Common.API.Model.Machine
{
    /// <summary>One prize of a bonus game's prize table, by its id and kind.</summary>
    public interface IBonusPrizeMessage
    {
        int id { get; }

        BonusPrizeType type { get; }
    }

    /// <summary>A prize that may be a jackpot (by its jackpot id) or none.</summary>
    public interface IEmptyJackpotPrize : IBonusPrizeMessage
    {
    }
}
