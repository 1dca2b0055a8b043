using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Shared.Maas.Providers
{
    /// <summary>
    /// The server's field as a reels' view (a copy of its lists, so the view may be changed).
    /// </summary>
    public class ViewReelsProvider : IProvider<GameField, List<List<int>>>
    {
        public List<List<int>> ConvertObject(GameField obj)
        {
            var viewReels = new List<List<int>>();
            Map(obj, viewReels);
            return viewReels;
        }

        public void Map(GameField source, List<List<int>> target)
        {
            target.Clear();
            if (source?.Reels != null)
            {
                target.AddRange(source.Reels.Select(reel => reel.ToList()));
            }
        }
    }
}
