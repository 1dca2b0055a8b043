/*
 * Announces bet changes through BetUpdated, passing the bet data and its source.
 */
using System;

namespace ZALVETIA.Machines.Shared.Managers
{
    public interface IBetUpdateManager : IDisposable
    {
        event Action<BetsInfoData, BetUpdateSource> BetUpdated;
    }
}
