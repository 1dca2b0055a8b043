using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Slot.Slot151.Config;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot151
{
    /// <summary>
    /// The slot's parameters: its scatters (the plain and the jackpot scatter) and its wilds (the plain, jackpot and
    /// mystery wilds with their variants and multiplying wilds), as its constants name them.
    /// </summary>
    public class Slot151Params : DefaultGraphicsSlotParams
    {
        public Slot151Params()
        {
            ScatterIconsIds = new List<int> { Slot151Constants.ScatterIconDefaultId, Slot151Constants.ScatterIconJackpotId };
            WildIconsIds = new[] { Slot151Constants.WildIconDefaultId, Slot151Constants.WildIconJackpotId, Slot151Constants.WildIconMysteryId }
                .Concat(Slot151Constants.WildIconDefaultIds).Concat(Slot151Constants.WildIconMultiplyingIds).ToList();
            ScatterIcons = ScatterIconsIds.Select(icon => new IconDescr(icon, 1)).ToList();
            WildIcons = WildIconsIds.Select(icon => new IconDescr(icon, 1)).ToList();
        }

        public List<int> ScatterIconsIds { get; }

        public List<int> WildIconsIds { get; }
    }
}
