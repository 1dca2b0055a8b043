/*
 * Translates between jackpot ids, lowercase jackpot names and icon ids for the jackpot popup. It
 * uses three fixed dictionaries built per instance. The id-to-name and name-to-id tables mirror
 * each other over ids 0, 1, 2 and 4, with no entry for 3.
 */
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Configs
{
    public class Slot424JackpotsConfig : IJackpotPopupTypeMapping
    {
        private readonly IDictionary<int, string> _jackpotTypeMapping = new Dictionary<int, string>
        {
            {0, "mini"},
            {1, "minor"},
            {2, "major"},
            {4, "mega"},
        };

        private readonly IDictionary<string, int> _jackpotNameMapping = new Dictionary<string, int>
        {
            {"mini", 0},
            {"minor", 1},
            {"major", 2},
            {"mega", 4},
        };

        private readonly IDictionary<int, int> _iconToJackpotIdMapping = new Dictionary<int, int>
        {
            {25, 0},
            {26, 1},
            {27, 2},
        };

        public string GetType(int jackpotId)
        {
            // This indexes the dictionary directly, so any id other than 0, 1, 2 or 4 throws
            // KeyNotFoundException.
            return _jackpotTypeMapping[jackpotId];
        }

        public int GetJackpotId(string jackpotName)
        {
            // It tries an exact match first, then a lowercase retry, so "Major" resolves to 2. An
            // unknown name returns -1, and a null name throws from the dictionary lookup.
            if (_jackpotNameMapping.TryGetValue(jackpotName, out var value))
            {
                return value;
            }

            if (_jackpotNameMapping.TryGetValue(jackpotName.ToLowerInvariant(), out var valueLower))
            {
                return valueLower;
            }

            return -1;
        }

        public int GetJackpotId(int iconId)
        {
            // Icon 26 yields id 1. Unmapped icons return -1, and no icon maps to jackpot id 4.
            if (_iconToJackpotIdMapping.TryGetValue(iconId, out var value))
            {
                return value;
            }

            return -1;
        }
    }
}
