using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Counter;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Convertors
{
    /// <summary>
    /// Reads an answer's re-spins' counters: each grid's by its tag (GRID_ and the counter's id),
    /// and the model's re-spins left and given as the most any grid has.
    /// </summary>
    public class Slot409ReSpinsCounterConvertor
    {
        private const string GridTagPrefix = "GRID_";

        public void Convert(DefaultReSpinsCounters source, ISlot409ReSpinsCountersHolder target)
        {
            var counters = source?.Counters ?? new List<DefaultReSpinsCounter>();
            var model = new Slot409ReSpinsCountersModel();
            foreach (var counter in counters)
            {
                model.ReSpinsCounterByTag[GridTagPrefix + counter.Id] = new Slot409ReSpinsCounterModel
                {
                    ReSpinCount = counter.CurrentAmount,
                    TotalReSpins = counter.TotalAmount
                };
            }

            target.ReSpinsCountersModel = model;
            target.ReSpinCount = counters.Select(c => c.CurrentAmount).DefaultIfEmpty(0).Max();
            target.ReSpinTotalAmount = counters.Select(c => c.TotalAmount).DefaultIfEmpty(0).Max();
        }
    }
}
