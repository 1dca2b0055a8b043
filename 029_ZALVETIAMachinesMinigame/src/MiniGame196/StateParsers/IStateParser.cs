/*
 * Parser bound to one prize type that decides whether it accepts a prize and extracts a value,
 * string and state from it.
 */
using Slots.Common.API.Model.Machine;
namespace ZALVETIA.Machines.Minigame.MiniGame196.StateParsers
{
    public interface IStateParser<T> where T : IBonusPrizeMessage
    {
        BonusPrizeType Type { get; }

        bool IsAccepted(T prize);
        double GetValue(T prize);
        string GetString(T prize);
        string GetState(T prize);
    }
}
