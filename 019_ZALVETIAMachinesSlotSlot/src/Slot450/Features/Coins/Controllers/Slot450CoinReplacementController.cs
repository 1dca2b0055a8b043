/*
 * Swaps the icons at the current spin response's coin replacement positions directly on the
 * rhombus reel engine. ReplaceIconsWithIconId writes one given icon to every such position, and
 * ReplaceIconsToInitial writes back the icon the response's view reels hold there. Both return
 * without change when there is no current response or no replacement list.
 */
using System;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Controllers
{
    public class Slot450CoinReplacementController : ISlot450CoinReplacementController
    {
        private readonly IRhombusReelEngine _reelEngine;
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly Slot450MainConfig _config;

        public Slot450CoinReplacementController(IRhombusReelEngine reelEngine,
                                                IResponseProvider<Slot450MaasSpinModel> responseProvider,
                                                Slot450MainConfig config)
        {
            _reelEngine = reelEngine;
            _responseProvider = responseProvider;
            _config = config;
        }

        public void ReplaceIconsToInitial()
        {
            var replacements = _responseProvider.Current?.CoinIconReplacements;
            var initialIcons = _responseProvider.Current?.ViewReels;

            if (replacements == null || initialIcons == null) return;

            foreach (var replacement in replacements)
            {
                // View reels are indexed by position X, then Y.
                ReplaceIcon(new IconIndex(replacement.Position.X, replacement.Position.Y, _config.Icons.MysteryIconId, true),
                    initialIcons[replacement.Position.X][replacement.Position.Y]);
            }
        }

        public void ReplaceIconsWithIconId(int iconId)
        {
            var replacements = _responseProvider.Current?.CoinIconReplacements;

            if (replacements == null) return;

            foreach (var replacement in replacements)
            {
                ReplaceIcon(new IconIndex(replacement.Position.X, replacement.Position.Y, replacement.FromIconId, true), iconId);
            }
        }

        /// <summary>
        /// Only the reel and line of the index reach the engine, and any exception from the engine
        /// is swallowed, so one failing position does not stop the remaining replacements.
        /// </summary>
        private void ReplaceIcon(IconIndex iconIndex, int iconId)
        {
            try
            {
                _reelEngine.ForceSetIconId(iconIndex.Reel, iconIndex.Line, iconId);
            }
            catch (Exception)
            {
            }
        }
    }
}
