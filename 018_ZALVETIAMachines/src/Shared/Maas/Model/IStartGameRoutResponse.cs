using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// The start route's model: the bets, the last bet, the reels' view and the next route.
    /// </summary>
    public interface IStartGameRoutResponse : IRouteResponse, IViewReelsResponse
    {
        IList<long> Bets { get; }

        long LastBet { get; }
    }
}
