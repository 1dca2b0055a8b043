using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Jackpot
{
    /// <summary>
    /// Slot409's one jackpot popup: its jackpot module maps the social jackpot to integration id 3 and registers the
    /// single popup "mega", so that id opens it.
    /// </summary>
    public class Slot409JackpotPopupTypeMapping : IJackpotPopupTypeMapping
    {
        private readonly IDictionary<int, string> _jackpotTypeMapping = new Dictionary<int, string>
        {
            {3, "mega"},
        };

        public string GetType(int jackpotId)
        {
            return _jackpotTypeMapping[jackpotId];
        }
    }
}
