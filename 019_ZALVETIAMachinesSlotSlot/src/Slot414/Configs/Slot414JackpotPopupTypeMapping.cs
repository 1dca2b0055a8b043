using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Configs
{
    /// <summary>
    /// Slot414's jackpot popups by the jackpots' ids: its jackpot module's integration ids (mini 0, minor 1, major 2,
    /// the social jackpot 3) to the popups it registers; the social jackpot opens "mega", as 409's mapping opens it
    /// for the same id (the module registers no popup of the social jackpot's own name).
    /// </summary>
    public class Slot414JackpotPopupTypeMapping : IJackpotPopupTypeMapping
    {
        private readonly IDictionary<int, string> _jackpotTypeMapping = new Dictionary<int, string>
        {
            {0, "mini"},
            {1, "minor"},
            {2, "major"},
            {3, "mega"},
        };

        public string GetType(int jackpotId)
        {
            return _jackpotTypeMapping[jackpotId];
        }
    }
}
