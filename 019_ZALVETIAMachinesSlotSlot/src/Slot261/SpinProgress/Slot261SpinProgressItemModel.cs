using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot261.SpinProgress
{
    /// <summary>
    /// One bet's spin progress: the bet's value, the progress made and the reels' cells it has marked, the first of the
    /// cells given, one a step.
    /// </summary>
    public class Slot261SpinProgressItemModel
    {
        public Slot261SpinProgressItemModel(long bet, int value, IEnumerable<int> icons)
        {
            BetValue = bet;
            ProgressValue = value;
            StickyIndexes = icons.Take(value).ToList();
        }

        public long BetValue { get; }

        public int ProgressValue { get; }

        public List<int> StickyIndexes { get; }
    }
}
