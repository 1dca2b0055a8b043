using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot309.Progress
{
    /// <summary>The reels' cells a bet's progress marks, in the order it marks them: the slot's cells, reel by reel.</summary>
    public class Slot309ProgressIconsProvider
    {
        private readonly IGraphicsSlotParams _slotParams;

        public Slot309ProgressIconsProvider(IGraphicsSlotParams slotParams)
        {
            _slotParams = slotParams;
        }

        public List<int> GetItems() => Enumerable.Range(0, _slotParams.SlotColumns * _slotParams.SlotRows).ToList();
    }
}
