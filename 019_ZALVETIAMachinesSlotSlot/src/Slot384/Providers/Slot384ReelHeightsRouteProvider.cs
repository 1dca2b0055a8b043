using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Model;
using ZALVETIA.Machines.Slot.Slot.Slot384.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers
{
    /// <summary>
    /// A route provider of Slot384's spin model that also tells each reel's icons count, read from the answer's field
    /// as the route provider turned it (424's engines, which its builder module takes, stand by the reels' heights).
    /// </summary>
    public class Slot384ReelHeightsRouteProvider<TResponse> : IProvider<TResponse, Slot384MaasSpinModel>
    {
        private readonly IProvider<TResponse, Slot384MaasSpinModel> _routeProvider;

        public Slot384ReelHeightsRouteProvider(IProvider<TResponse, Slot384MaasSpinModel> routeProvider)
        {
            _routeProvider = routeProvider;
        }

        public Slot384MaasSpinModel ConvertObject(TResponse obj)
        {
            var result = new Slot384MaasSpinModel();
            Map(obj, result);
            return result;
        }

        public void Map(TResponse source, Slot384MaasSpinModel target)
        {
            _routeProvider.Map(source, target);
            target.WaysCountInfoModel = new WaysCountInfoModel
            {
                IconsCountByReelPosition = (target.ViewReels ?? new()).Select((reel, index) => (reel, index)).ToDictionary(r => r.index, r => r.reel.Count)
            };
        }
    }
}
