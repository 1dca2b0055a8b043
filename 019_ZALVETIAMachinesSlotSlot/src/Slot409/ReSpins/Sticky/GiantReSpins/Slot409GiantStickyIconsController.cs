/*
 * Sticks the giant scatter icon for respins. It reads the icon id at the configured giant position
 * in the current view reels and looks up which scatter color group holds that id. If no group
 * holds it, nothing is stuck. In single grid mode one icon is stuck at the giant position, and in
 * double mode one at every configured double-RS position. Each icon gets its resource by color,
 * its index, the giant price and an animation start, and all positions are stuck concurrently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot409.CashIcon;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.GiantReSpins
{
    public class Slot409GiantStickyIconsController : ISlot409StickyIconsController
    {
        private readonly Slot409GiantIconsConfig _giantIconsConfig;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly Slot409IconsConfig _iconsConfig;
        private readonly Slot409GiantCashIconProvider _cashIconProvider;
        private readonly IStickyIconController _stickyIconController;
        private readonly ICondition _isSingleGrid;

        public Slot409GiantStickyIconsController(Slot409GiantIconsConfig giantIconsConfig, IConditionProvider conditionProvider, IResponseProvider<SpinResponse> responseProvider,
            Slot409IconsConfig iconsConfig, Slot409GiantCashIconProvider cashIconProvider, IStickyIconController stickyIconController)
        {
            _giantIconsConfig = giantIconsConfig; 
            _responseProvider = responseProvider;
            _iconsConfig = iconsConfig;
            _cashIconProvider = cashIconProvider;
            _stickyIconController = stickyIconController;
            // The single-grid decision below is made with the condition named "IsRegularRsMode".
            _isSingleGrid = conditionProvider.GetCondition<ICondition>("IsRegularRsMode");
        }

        public async Task StickAndSetUpIconsAsync(CancellationToken token)
        {
            // ViewReels is indexed as [X][Y] with the giant position's coordinates.
            var iconId = _responseProvider.Current.ViewReels[_giantIconsConfig.GiantIconPosition.X][
                _giantIconsConfig.GiantIconPosition.Y];

            if (!TryGetStickyInfo(iconId, out var info))
            {
                return;
            }

            IList<Evtero.Point> giantRsIconPositions;
            // When the condition is not satisfied, the double-RS position list from config is
            // used.
            if (!_isSingleGrid.IsSatisfied())
            {
                giantRsIconPositions = _giantIconsConfig.GiantIconDoubleRsPositions;
            }
            else
            {
                IList<Evtero.Point> list = new List<Evtero.Point>()
                {
                    _giantIconsConfig.GiantIconPosition
                };
                giantRsIconPositions = list;
            }

            // The same color and icon id, both read from the one giant position, are used for
            // every target position. A null color key yields the resource id "scatter__giant".
            await Task.WhenAll(giantRsIconPositions.Select(p => StickySingleIconAsync(p, info.Value.Key ?? "", iconId, token)));
        }

        private async Task StickySingleIconAsync(Evtero.Point giantIconPosition, string color, int iconId, CancellationToken token)
        {
            var stickyScatter = await _stickyIconController
                .StickAsync<Slot409StickyIconUiControl>("scatter_" + color + "_giant", giantIconPosition, token);
            
            // Each icon's index uses its own target position but the shared icon id.
            stickyScatter.IconIndex = new IconIndex(giantIconPosition.X, giantIconPosition.Y, iconId, true);
            
            // The price is fetched once per icon from the cash provider.
            var price = _cashIconProvider.GetGiantIconPrice();
            stickyScatter.SetValue(price);
            
            stickyScatter.Anim();
        }
        
        public IList<Slot409StickyIconUiControl> GetScatter()
        {
            return _stickyIconController.GetIcons<Slot409StickyIconUiControl>();
        }
        
        /// <summary>
        /// Casting to a nullable pair makes FirstOrDefault return null when no color lists the id,
        /// so HasValue reports the miss. If several colors list the id, the first in enumeration
        /// order wins.
        /// </summary>
        private bool TryGetStickyInfo(int iconid, out KeyValuePair<string, IList<int>>? info)
        {
            info = _iconsConfig.ScatIconsByColor
                .Where(x => x.Value.Contains(iconid))
                .Select(x => (KeyValuePair<string, IList<int>>?)x)
                .FirstOrDefault();

            return info.HasValue;
        }
        
        public void RemoveAll()
        {
            _stickyIconController.RemoveIcons();
        }
    }
}
