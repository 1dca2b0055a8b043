/*
 * Decides which icons count as random wilds and what they become: any id from ReplaceFromStartId
 * to ReplaceFromEndId, both ends included, is a random wild, and every such id is replaced by the
 * same substitute icon.
 */
using ZALVETIA.Machines.Slot.Slot.Slot142.RandomWild;
using ZALVETIA.Machines.Slot.Slot.Slot174.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.RandomWild
{
    internal class Slot174IconReplaceRule : IIconReplaceRule
    {
        private readonly Slot174Config _config;

        public Slot174IconReplaceRule(Slot174Config config)
        {
            _config = config;
        }

        public bool IsRandomWildIcon(int iconId)
        {
            return iconId >= _config.RandomWild.ReplaceFromStartId && iconId <= _config.RandomWild.ReplaceFromEndId;
        }

        public int GetReplacedWildIcon(int iconId)
        {
            return _config.RandomWild.RandomWildSubstituteIconId;
        }
    }
}
