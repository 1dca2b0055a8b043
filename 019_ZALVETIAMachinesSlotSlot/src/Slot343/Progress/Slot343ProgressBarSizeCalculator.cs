/*
 * Converts between progress bar sizes and their indexes for the current bet. It finds the
 * progress-by-bet item whose BetValue equals the current bet value. CalculateSize then returns the
 * position of that item's Size in the list 7, 10, 15.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Progress;

namespace ZALVETIA.Machines.Slot.Slot.Slot343.Progress
{
    public class Slot343ProgressBarSizeCalculator : IProgressBarSizeCalculator
    {
        private readonly IBetManagerProvider _betManagerProvider;
        private readonly IProgressByBetDataProvider _dataProvider;
        /// <summary>
        /// A new list is built on each access.
        /// </summary>
        protected virtual List<int> Size => new List<int>() {7, 10, 15};

        public Slot343ProgressBarSizeCalculator(IBetManagerProvider betManagerProvider,IProgressByBetDataProvider dataProvider)
        {
            _betManagerProvider = betManagerProvider;
            _dataProvider = dataProvider;
        }

        public int GetSize(int size)
        {
            // Returns a size only if it is in the list: GetSize(10) gives 10, GetSize(8) gives 0.
            return !Size.Contains(size) ? 0 : size;
        }

        public int CalculateSize()
        {
            var model = ProgressByBetItemModel();
            // A Size of 15 gives 2. With no matching item the 0 fallback is not in the list, so
            // IndexOf returns -1.
            return Size.IndexOf(model?.Size ?? 0);
        }
        
        public ProgressByBetItemModel ProgressByBetItemModel()
        {
            var betManager = _dataProvider.GetData();
            // Despite its name, betId holds the bet value that GetBetValue returns for the current
            // BetId.
            var betId = _betManagerProvider.BetManager.GetBetValue(_betManagerProvider.BetManager.BetId);
            // First item with that bet value, or null if none matches.
            return betManager.Items.FirstOrDefault(d => d.BetValue == betId);
        }
    }
}
