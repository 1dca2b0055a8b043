using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot261.SpinProgress;

namespace ZALVETIA.Machines.Slot.Slot.Slot343.Progress
{
    /// <summary>
    /// The spin progress of each bet and the bar's size: a bet's progress is completed once it fills the bar; a bet
    /// with none kept has made none.
    /// </summary>
    public class Slot343SpinProgressModel
    {
        private readonly Dictionary<long, Slot261SpinProgressItemModel> _items = new Dictionary<long, Slot261SpinProgressItemModel>();
        private int _size;

        public Slot343SpinProgressModel(int size)
        {
            _size = size;
        }

        public void Set(Slot261SpinProgressItemModel item) => _items[item.BetValue] = item;

        public Slot261SpinProgressItemModel Get(double bet) =>
            _items.TryGetValue((long)bet, out var item) ? item : new Slot261SpinProgressItemModel((long)bet, 0, Enumerable.Empty<int>());

        public bool IsCompleted(double bet) => Get(bet).ProgressValue >= _size;

        public void SetProgressSize(int size) => _size = size;

        public void Remove(double bet) => _items.Remove((long)bet);
    }
}
