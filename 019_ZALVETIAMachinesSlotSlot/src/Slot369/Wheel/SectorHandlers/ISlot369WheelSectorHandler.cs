using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.SectorHandlers
{
    /// <summary>What the wheel's stop on one sector type plays.</summary>
    public interface ISlot369WheelSectorHandler
    {
        string SectorType { get; }

        Task HandleAsync(Slot369WheelDto wheel, CancellationToken token);
    }
}
