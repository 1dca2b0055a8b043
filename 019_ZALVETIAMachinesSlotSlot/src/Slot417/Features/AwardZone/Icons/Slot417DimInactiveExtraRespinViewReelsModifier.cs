/*
 * A view reels modifier that adds the dim offset to every extra respin icon whose cell is not
 * among the active positions read from the first entry of the respin retrigger payload.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using Evtero;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone.Icons
{
    public class Slot417DimInactiveExtraRespinViewReelsModifier : IViewReelsModifier
    {
        private readonly Slot417MainConfig _mainConfig;
        private readonly List<Point> _activeExtraRespins;

        public Slot417DimInactiveExtraRespinViewReelsModifier(Slot417MainConfig mainConfig, Dictionary<string, List<string>> respinRetriggerPayload)
        {
            _mainConfig = mainConfig;
            // Only the first dictionary entry is used, and a non-null dictionary must have one. A
            // null payload gives an empty list, so every extra respin icon gets dimmed.
            _activeExtraRespins = respinRetriggerPayload != null ? respinRetriggerPayload.First().Value.ConvertAll(x => x.ToPointLocation()) : new List<Point>();
        }

        public void Modify(List<List<int>> viewReels)
        {
            viewReels.For((reels, reel, line) =>
            {
                // A point's Y is matched against the reel and its X against the line. The offset
                // is added in place, once per matching cell.
                if (_mainConfig.Icons.ExtraRespinIcons.Any(x => x == reels[reel][line]) && !_activeExtraRespins.Any(icon => icon.Y == reel && icon.X == line))
                {
                    reels[reel][line] += _mainConfig.ParamsConfig.IconIdColorToDimOffset;
                }
            });
        }
    }
}
