using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// The symbols the server puts on the reels, as the server sends them (one list a reel).
    /// </summary>
    public class GameField
    {
        public List<List<int>> Reels { get; set; }
    }
}
