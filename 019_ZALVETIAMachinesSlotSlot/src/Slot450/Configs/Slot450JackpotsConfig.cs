/*
 * Maps jackpot ids to popup type names and back, and maps certain icon ids to jackpot ids. All
 * three tables are fixed in code, and jackpot id 3 appears in none of them.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Configs
{
    public class Slot450JackpotsConfig : IJackpotPopupTypeMapping
    {
        private readonly IDictionary<int, string> _jackpotTypeMapping = new Dictionary<int, string>
        {
            { 0, "mini" },
            { 1, "minor" },
            { 2, "major" },
            { 4, "grand" },
            { 5, "mega" },
        };

        private readonly IDictionary<string, int> _jackpotNameMapping = new Dictionary<string, int>
        {
            { "mini", 0 },
            { "minor", 1 },
            { "major", 2 },
            { "grand", 4 },
            { "mega", 5 },
        };

        private readonly IDictionary<int, int> _iconToJackpotIdMapping = new Dictionary<int, int>
        {
            { 29, 0 },
            { 30, 1 },
        };

        /// <summary>
        /// Indexes the dictionary directly, so an id with no entry, such as 3, throws
        /// KeyNotFoundException instead of returning a default.
        /// </summary>
        public string GetType(int jackpotId) => _jackpotTypeMapping[jackpotId];
        
        /// <summary>
        /// Tries the exact name first, then its lower-case form. For example, 'Major' misses the
        /// first lookup, finds 'major' and returns 2. Unknown names return -1.
        /// </summary>
        public int GetJackpotId(string jackpotName)
        {
            if (_jackpotNameMapping.TryGetValue(jackpotName, out var id))
            {
                return id;
            }

            if (_jackpotNameMapping.TryGetValue(jackpotName.ToLowerInvariant(), out var lowerCaseId))
            {
                return lowerCaseId;
            }

            return -1;
        }

        /// <summary>
        /// Only the two listed icon ids resolve; any other icon id yields -1.
        /// </summary>
        public int GetJackpotId(int iconId)
        {
            if (_iconToJackpotIdMapping.TryGetValue(iconId, out var windowId))
            {
                return windowId;
            }
            
            return -1;
        }
    }
}
