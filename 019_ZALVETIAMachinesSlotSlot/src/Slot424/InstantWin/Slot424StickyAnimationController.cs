/*
 * Puts the boost's multipliers on the re-spins' sticky icons in two steps that must run in order.
 * SetMultipliers records every boosted cell in the shared boost data holder and writes the
 * multiplier text on any icon already stuck there. ShowMultipliersAsync then plays the show
 * animation of each stuck icon whose position the holder marks as boosted, all at once on the
 * frame pulse. Icons have to be stuck before SetMultipliers runs, or their text is not set.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common.Helpers;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin
{
    /// <summary>
    /// The boost's multipliers on the sticky icons: the spin's boost feature (the start's where no spin came, as the re-spins'
    /// recovery sets them) gives each boosted cell its multiplier, which
    /// its sticky icon shows and the re-spins' data marks as boosted; the boosted icons then show them together.
    /// </summary>
    public class Slot424StickyAnimationController
    {
        private readonly IStickyIconController _stickyIconController;
        private readonly Slot424RespinBoosIconsDataHolder _boostIconsDataHolder;
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startModel;
        private readonly IFramePulse _framePulse;

        public Slot424StickyAnimationController(IStickyIconController stickyIconController, Slot424RespinBoosIconsDataHolder boostIconsDataHolder,
            IResponseProvider<Slot424MaasSpinModel> spinModel, IResponseProvider<Slot424MaasStartGameModel> startModel, IFramePulse framePulse)
        {
            _startModel = startModel;
            _stickyIconController = stickyIconController;
            _boostIconsDataHolder = boostIconsDataHolder;
            _spinModel = spinModel;
            _framePulse = framePulse;
        }

        public void SetMultipliers()
        {
            // The start answer is read only when there is no spin answer. A spin answer without a
            // boost feature gives null here and sets nothing, with no fallback to the start's.
            var items = (_spinModel.Current == null ? _startModel.Current?.BoostFeatureModel : _spinModel.Current.BoostFeatureModel)?.MultiplierItems;
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                // X is the reel and Y the line, the same order the sticky icons controller uses to
                // index the view reels.
                var position = new Point(item.IconIndex.Reel, item.IconIndex.Line);
                // Recorded even where no icon is stuck, so the holder lists every boosted cell.
                _boostIconsDataHolder.AddBoostedIcon(position);
                if (_stickyIconController.IsExists(position))
                {
                    _stickyIconController.GetIcon<Slot424StickyIconUiControl>(position).SetMultiplier(item.Value);
                }
            }
        }

        public Task ShowMultipliersAsync(CancellationToken token)
        {
            var actions = _stickyIconController.GetIcons<Slot424StickyIconUiControl>()
                .Where(icon => _boostIconsDataHolder.IsIconBoosted(icon.CurrentPosition))
                .Select(icon => icon.ShowMultiplierAction())
                .ToArray();
            // With no boosted icon, the returned task is already complete and no action is
            // started.
            return actions.Length == 0 ? Task.CompletedTask : _framePulse.StartActionSafeAsync(new ParallelInterval(actions), token);
        }
    }
}
