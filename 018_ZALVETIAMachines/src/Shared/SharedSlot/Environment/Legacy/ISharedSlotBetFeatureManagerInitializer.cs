/*
 * Asynchronously builds a GameFeatureManager from the bet list, the last bet and the original
 * maximum bet.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;

namespace ZALVETIA.Machines.Shared.SharedSlot.Environment.Legacy
{
    public interface ISharedSlotBetFeatureManagerInitializer
    {
        Task<GameFeatureManager> Init(long[] bets, long lastBet, long originalMaxBet);
    }
}
