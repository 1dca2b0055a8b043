using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Shared.Slot.Progress
{
    /// <summary>
    /// The progress of every bet: its items, and the bets' values they are kept for.
    /// </summary>
    public class ProgressByBetModel
    {
        public List<ProgressByBetItemModel> Items { get; } = new List<ProgressByBetItemModel>();

        public IEnumerable<long> ItemsBets => Items.Select(i => i.BetValue);

        public bool TryGetItem(long bet, out ProgressByBetItemModel item)
        {
            item = Items.FirstOrDefault(i => i.BetValue == bet);
            return item != null;
        }
    }
}
