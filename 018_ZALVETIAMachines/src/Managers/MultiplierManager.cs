using Slots.Common;
using ZALVETIA.Machines.Managers.VideoSlot;

namespace ZALVETIA.Machines.Managers
{
    /// <summary>
    /// The bet of a ways machine whose bet is a multiplier (60's, 96's): it has no lines of the player's to choose
    /// (its footer shows none), so it plays every line the start response offers, and only the bet changes; the bet
    /// multiplier the start offers is the base's.
    /// </summary>
    public class MultiplierManager : StaticLinesBetManager
    {
        public MultiplierManager(int gameSubTypeId, GameSession gameSession, IEventAggregator eventAggregator)
            : base(gameSubTypeId, gameSession, eventAggregator)
        {
        }
    }
}
