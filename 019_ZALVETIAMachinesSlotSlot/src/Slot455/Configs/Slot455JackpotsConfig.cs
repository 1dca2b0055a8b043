/*
 * Maps jackpot ids to type names and back, and maps certain icon ids to jackpot ids, using three
 * fixed dictionaries. The name lookup tries the exact name first and then its lower-case form, so
 * "MAJOR" finds 2.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455JackpotsConfig : IJackpotPopupTypeMapping
    {
        /// <summary>
        /// Uses the indexer, so an id not in the table, such as 3, throws KeyNotFoundException
        /// instead of returning a default.
        /// </summary>
        public string GetType(int jackpotId)
        {
            return _jackpotTypeMapping[jackpotId];
        }

        public int GetJackpotId(string jackpotName)
        {
            if (_jackpotNameMapping.TryGetValue(jackpotName, out int jackpotId))
            {
                return jackpotId;
            }
            
            if (_jackpotNameMapping.TryGetValue(jackpotName.ToLowerInvariant(), out jackpotId))
            {
                return jackpotId;
            }
            
            // Unknown names give -1.
            return -1;
        }

        /// <summary>
        /// Icons 26, 27, 28 and 29 give 0, 1, 5 and 2; any other icon gives -1.
        /// </summary>
        public int GetJackpotId(int iconId)
        {           
            if (_iconToJackpotIdMapping.TryGetValue(iconId, out int jackpotId))
            {
                return jackpotId;
            }

            return -1;
        }
        
        private readonly IDictionary<int, string> _jackpotTypeMapping = new Dictionary<int, string>
        {
            {0, "mini"}, {1, "minor"}, {2, "major"}, {5, "maxi"}, {4, "mega"}
        };

        private readonly IDictionary<string, int> _jackpotNameMapping = new Dictionary<string, int>
        {
            {"mini", 0}, {"minor", 1}, {"major", 2}, {"maxi", 5}, {"mega", 4}
        };

        private readonly IDictionary<int, int> _iconToJackpotIdMapping = new Dictionary<int, int>
        {
            { 26, 0}, 
            { 27, 1}, 
            { 28, 5}, 
            { 29, 2},
        };
    }
}
