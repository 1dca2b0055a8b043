using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.SectorHandlers;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel
{
    /// <summary>Hands the wheel's stop to the handler of its sector's type (none plays for a type no handler serves).</summary>
    public class Slot369WheelGameResultProcessor
    {
        private readonly IEnumerable<ISlot369WheelSectorHandler> _handlers;

        public Slot369WheelGameResultProcessor(IEnumerable<ISlot369WheelSectorHandler> handlers)
        {
            _handlers = handlers;
        }

        public Task ProcessAsync(Slot369WheelDto wheel, CancellationToken token) =>
            _handlers.FirstOrDefault(h => h.SectorType == wheel.SectorType)?.HandleAsync(wheel, token) ?? Task.CompletedTask;
    }
}
