using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Workers
{
    /// <summary>
    /// After a re-spin stops: the award zone moved to the re-spin's first checkpoint, collecting the extra re-spin icons
    /// the re-spin landed (those its answer left undimmed), at their places on the view counted row by row.
    /// </summary>
    public class Slot417AwardZoneRespinResizeWorker : IWorker
    {
        private readonly Slot417AwardZoneCollectController _collectController;
        private readonly IResponseProvider<Slot417MaasSpinModel> _responseProvider;
        private readonly Slot417MainConfig _mainConfig;

        public Slot417AwardZoneRespinResizeWorker(Slot417AwardZoneCollectController collectController,
            IResponseProvider<Slot417MaasSpinModel> responseProvider, Slot417MainConfig mainConfig)
        {
            _collectController = collectController;
            _responseProvider = responseProvider;
            _mainConfig = mainConfig;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            var viewReels = _responseProvider.Current.ViewReels;
            var extraRespinsPositions = viewReels.Find(_mainConfig.Icons.ExtraRespinIcons)
                .Select(icon => viewReels.GetPosition(icon.Reel, icon.Line)).ToList();
            return _collectController.ResizeAndCollectExtraRespinsAsync(extraRespinsPositions, token);
        }
    }
}
