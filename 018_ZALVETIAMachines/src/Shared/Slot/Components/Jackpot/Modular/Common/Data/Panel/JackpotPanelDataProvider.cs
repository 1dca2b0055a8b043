/*
 * Answers a jackpot's amount by asking the first registered calculator whose type matches, and
 * searches the calculators anew on each call.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Item;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Panel
{
    /// <summary>A jackpot's amount from the calculator the machine registers for it (none: no amount, 0).</summary>
    public class JackpotPanelDataProvider : IJackpotPanelDataProvider
    {
        private readonly IEnumerable<IJackpotElementDataCalculator> _calculators;

        public JackpotPanelDataProvider(IEnumerable<IJackpotElementDataCalculator> calculators)
        {
            _calculators = calculators;
        }

        public JackpotItemData GetDataForType(NamedJackpot type)
        {
            // With no matching calculator, or one that returns null data, the amount is 0.
            return _calculators.FirstOrDefault(c => c.Type == type)?.GetData() ?? new JackpotItemData(0);
        }
    }
}
