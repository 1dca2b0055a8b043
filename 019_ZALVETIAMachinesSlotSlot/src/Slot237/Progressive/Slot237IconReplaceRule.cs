/*
 * Maps chest wild icons to substitutes by position: an icon at index i of ChestWildIds becomes
 * ChestWildSubstituteIds[i], and any other icon is returned unchanged. Both arrays therefore need
 * matching order, with at least as many substitutes as wilds.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot142.RandomWild;
using ZALVETIA.Machines.Slot.SlotCommon.Slot237;

namespace ZALVETIA.Machines.Slot.Slot.Slot237.Progressive
{
    internal class Slot237IconReplaceRule: IIconReplaceRule
    {
        private readonly Slot237Config _config;

        public Slot237IconReplaceRule(Slot237Config config)
        {
            _config = config;
        }

        public bool IsRandomWildIcon(int iconId)
        {
            return _config.Slot.ChestWildIds.Contains(iconId);
        }

        public int GetReplacedWildIcon(int iconId)
        {
            int ind = System.Array.IndexOf(_config.Slot.ChestWildIds, iconId);
            return ind >= 0 ? _config.Slot.ChestWildSubstituteIds[ind] : iconId;
        }
    }
}
