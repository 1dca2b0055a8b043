using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// A route's model with the symbols to show on the reels.
    /// </summary>
    public interface IViewReelsResponse
    {
        List<List<int>> ViewReels { get; }
    }
}
