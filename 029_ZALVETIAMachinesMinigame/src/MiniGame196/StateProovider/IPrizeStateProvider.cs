/*
 * Extracts type, value, string and state from a prize, reporting the type per prize.
 */
using Slots.Common.API.Model.Machine;
namespace ZALVETIA.Machines.Minigame.MiniGame196.StateProovider
{
    public interface IPrizeStateProvider<T> where T : IBonusPrizeMessage
    {
        /// <summary>
        /// Because it takes a parameter, this overloads object.GetType() instead of hiding it.
        /// </summary>
        BonusPrizeType GetType(T prize);
        double GetValue(T prize);
        string GetString(T prize);
        string GetState(T prize);
    }
}
