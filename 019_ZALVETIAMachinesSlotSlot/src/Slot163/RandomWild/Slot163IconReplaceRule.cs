/*
 * Treats any icon id in the inclusive range ReplaceFromStartId to ReplaceFromEndId as a random
 * wild, and maps each one to the single configured ReplaceToId; for example, a range of 10 to 12
 * matches 10, 11 and 12.
 */
using ZALVETIA.Machines.Slot.Slot.Slot142.RandomWild;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.RandomWild
{
    internal class Slot163IconReplaceRule : IIconReplaceRule
    {
        private readonly Slot163Config _config;

        public Slot163IconReplaceRule(Slot163Config config)
        {
            _config = config;
        }

        public bool IsRandomWildIcon(int iconId)
        {
            return iconId >= _config.RandomWild.ReplaceFromStartId && iconId <= _config.RandomWild.ReplaceFromEndId;
        }

        public int GetReplacedWildIcon(int iconId)
        {
            return _config.RandomWild.ReplaceToId;
        }
    }
}
