using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin
{
    /// <summary>
    /// The re-spins' sticky icons over the grid: each cell the answers made sticky (the route providers hold them) gets its
    /// icon stuck over it once, the icon the cell shows in the spin's view (the start's, by reel, where no spin came yet).
    /// </summary>
    public class Slot424StickyIconsController
    {
        private readonly IStickyIconController _stickyIconController;
        private readonly Slot424RespinStickyIconsHolder _stickyIconsHolder;
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startModel;

        public Slot424StickyIconsController(IStickyIconController stickyIconController, Slot424RespinStickyIconsHolder stickyIconsHolder,
            IResponseProvider<Slot424MaasSpinModel> spinModel, IResponseProvider<Slot424MaasStartGameModel> startModel)
        {
            _stickyIconController = stickyIconController;
            _stickyIconsHolder = stickyIconsHolder;
            _spinModel = spinModel;
            _startModel = startModel;
        }

        public async Task StickAndSetUpIconsAsync(CancellationToken token)
        {
            // As the re-spins' reel state reads them: the spin's view by reel, else the start's by line.
            var reels = _spinModel.Current != null
                ? _spinModel.Current.ViewReels
                : new List<List<int>>(_startModel.Current.ViewReels).Transpose();
            foreach (var position in _stickyIconsHolder.GetStickyIcons())
            {
                if (!_stickyIconController.IsExists(position))
                {
                    await _stickyIconController.StickAsync<Slot424StickyIconUiControl>(reels[position.X][position.Y].ToString(), position, token);
                }
            }
        }

        public void RemoveAllIcons()
        {
            _stickyIconController.RemoveIcons();
        }
    }
}
