/*
 * Turns a numeric jackpot id into the popup type name requested through IJackpotPopupTypeMapping.
 * The table is built once per instance and never changed afterwards.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Configs
{
    public class Slot421JackpotPopupTypeMapping : IJackpotPopupTypeMapping
    {
        private readonly IDictionary<int, string> _jackpotTypeMapping;
        
        public Slot421JackpotPopupTypeMapping()
        {
            _jackpotTypeMapping = new Dictionary<int, string>
            {
                {5, "mini"},
                {4, "minor"},
                {3, "major"},
                {2, "grand"},
                {1, "mega"},
            };
        }
        
        public string GetType(int jackpotId)
        {
            // Plain dictionary indexing: GetType(2) returns "grand". An id outside 1 to 5 throws
            // KeyNotFoundException rather than returning null.
            return _jackpotTypeMapping[jackpotId];
        }
    }
}
