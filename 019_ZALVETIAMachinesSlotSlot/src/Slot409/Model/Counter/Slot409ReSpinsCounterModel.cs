using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Model.Counter
{
    /// <summary>
    /// One grid's re-spins: those left and those it was given.
    /// </summary>
    public class Slot409ReSpinsCounterModel
    {
        public static Slot409ReSpinsCounterModel Default => new Slot409ReSpinsCounterModel();

        public int ReSpinCount { get; set; }

        public int TotalReSpins { get; set; }
    }

    /// <summary>
    /// Each grid's re-spins by its tag (GRID_ and the counter's id).
    /// </summary>
    public class Slot409ReSpinsCountersModel
    {
        public IDictionary<string, Slot409ReSpinsCounterModel> ReSpinsCounterByTag { get; set; } =
            new Dictionary<string, Slot409ReSpinsCounterModel>();
    }

    /// <summary>
    /// A model that keeps the re-spins' counters (the spin and the start-game models).
    /// </summary>
    public interface ISlot409ReSpinsCountersHolder
    {
        int ReSpinCount { set; }

        int ReSpinTotalAmount { set; }

        Slot409ReSpinsCountersModel ReSpinsCountersModel { set; }
    }
}
