/*
 * Translates between jackpot ids, jackpot type names and jackpot icon ids through three fixed
 * dictionaries, implementing IJackpotPopupTypeMapping. The name-to-id and id-to-name tables are
 * inverses over ids 0, 1, 2, 3 and 5; id 4 has no entry. Adding a jackpot means adding its mirror
 * entry in both tables.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using Newtonsoft.Json.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Configs
{
    public class Slot451JackpotsConfig : IJackpotPopupTypeMapping
    {
        private readonly IDictionary<int, string> _jackpotTypeMapping = new Dictionary<int, string>()
        {
            [0] = "mini",
            [1] = "minor",
            [2] = "major",
            [3] = "grand",
            [5] = "super"
        };

        private readonly IDictionary<string, int> _jackpotNameMapping = new Dictionary<string, int>()
        {
            ["mini"] = 0,
            ["minor"] = 1,
            ["major"] = 2,
            ["grand"] = 3,
            ["super"] = 5
        };

        /// <summary>
        /// Icon 28 maps to jackpot id 5, the super jackpot (its wheel's).
        /// </summary>
        private readonly IDictionary<int, int> _iconToJackpotIdMapping = new Dictionary<int, int>()//key - icon id, value - jackpot id
        {
            [26] = 0,
            [27] = 1,
            [28] = 5,
            [29] = 2
        };

        public string GetType(int jackpotId)
        {
            // Throws KeyNotFoundException for ids outside 0 to 3 and 5.
            return _jackpotTypeMapping[jackpotId];
        }

        /// <summary>
        /// Tries the exact name first and then its lower-invariant form, so "grand", "Grand" and
        /// "GRAND" all give 3.
        /// </summary>
        public int GetJackpotId(string jackpotName)
        {
            if (_jackpotNameMapping.TryGetValue(jackpotName, out var result))
            {
                return result;
            }
            
            if (_jackpotNameMapping.TryGetValue(jackpotName.ToLowerInvariant(), out var result2))
            {
                return result2;
            }

            // An unknown name gives -1 instead of throwing. A null name throws from the dictionary
            // lookup.
            return -1;
        }

        //param - icon id
        public int GetJackpotId(int iconId)//return jackpot id
        {
            // Icons 26, 27 and 29 give ids 0, 1 and 2.
            if (_iconToJackpotIdMapping.TryGetValue(iconId, out var result))
            {
                return result;
            }

            // Unlike GetType, an unmapped icon gives -1 instead of throwing.
            return -1;
        }
    }
}
