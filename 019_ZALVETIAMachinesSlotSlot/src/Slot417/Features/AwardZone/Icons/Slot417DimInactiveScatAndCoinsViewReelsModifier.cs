/*
 * A view reels modifier that adds the dim offset to scatter and coin icons whose cells are not
 * active. Active scatter cells come from the free spin trigger payload. Active coin cells are the
 * union of the scatter pay payload and the award zone scatter pay payload. For each payload only
 * the first entry is read, and a null payload contributes no positions.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using Evtero;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone.Icons
{
    public class Slot417DimInactiveScatAndCoinsViewReelsModifier : IViewReelsModifier
    {
        private readonly Slot417MainConfig _mainConfig;
        private readonly List<Point> _activeScats;
        private readonly List<Point> _activeCoins;

        public Slot417DimInactiveScatAndCoinsViewReelsModifier(
            Slot417MainConfig mainConfig, 
            Dictionary<string, List<string>> freeSpinTriggerPayload, 
            Dictionary<string, List<string>> awardZoneScatterPayPayload,
            Dictionary<string, List<string>> scatterPayPayload)
        {
            _mainConfig = mainConfig;
            // A null payload leaves this list empty, so every scatter icon on the grid is dimmed.
            _activeScats = freeSpinTriggerPayload != null ? freeSpinTriggerPayload.First().Value.ConvertAll(x => x.ToPointLocation()) : new List<Point>();
            var activeRespinsScat = scatterPayPayload != null ? scatterPayPayload.First().Value.ConvertAll(x => x.ToPointLocation()) : new List<Point>();
            var activeFreeSpinsCoin = awardZoneScatterPayPayload != null ? awardZoneScatterPayPayload.First().Value.ConvertAll(x => x.ToPointLocation()) : new List<Point>();
            // Union drops points that are equal under Point's equality, so a cell listed in both
            // payloads appears once.
            _activeCoins = new List<Point>().Union(activeRespinsScat).Union(activeFreeSpinsCoin).ToList();
        }

        public void Modify(List<List<int>> viewReels)
        {
            viewReels.For(SetDimmedColorForInactiveScatsAndCoinIcons);
        }

        private void SetDimmedColorForInactiveScatsAndCoinIcons(List<List<int>> reels, int reel, int line)
        {
            // The || stops at the first true check, so a cell gets the offset at most once, even
            // if its id is in both the coin and the scatter lists.
            if (CanDimCoinIcon(reels[reel][line], reel, line) || CanDimScatIcon(reels[reel][line], reel, line))
            {
                reels[reel][line] += _mainConfig.ParamsConfig.IconIdColorToDimOffset;
            }
        }

        private bool CanDimScatIcon(int iconId, int reel, int line)
        {
            return _mainConfig.Icons.ScatIcons.Any(x => x == iconId) && !_activeScats.Any(icon => icon.Y == reel && icon.X == line);
        }

        private bool CanDimCoinIcon(int iconId, int reel, int line)
        {
            // The rule matches CanDimScatIcon, but it checks CoinIcons against the merged coin
            // positions.
            return _mainConfig.Icons.CoinIcons.Any(x => x == iconId) && !_activeCoins.Any(icon => icon.Y == reel && icon.X == line);
        }
    }
}
