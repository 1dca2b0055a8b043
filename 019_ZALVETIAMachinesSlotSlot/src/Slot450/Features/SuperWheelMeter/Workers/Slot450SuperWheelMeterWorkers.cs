using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.SuperWheelMeter.Workers
{
    /// <summary>The super wheel's meter shown on the milestone the answer gives (the game's start, the wheel's end).</summary>
    public class Slot450SuperWheelMeterInitWorker : IWorker
    {
        private readonly Slot450MilestoneController _milestoneController;

        public Slot450SuperWheelMeterInitWorker(Slot450MilestoneController milestoneController)
        {
            _milestoneController = milestoneController;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _milestoneController.Init();
            return Task.CompletedTask;
        }
    }

    /// <summary>The super wheel's meter moved on to the milestone the spin gave.</summary>
    public class Slot450SuperWheelMeterUpdateWorker : IWorker
    {
        private readonly Slot450MilestoneController _milestoneController;

        public Slot450SuperWheelMeterUpdateWorker(Slot450MilestoneController milestoneController)
        {
            _milestoneController = milestoneController;
        }

        public Task DoWorkAsync(CancellationToken token) => _milestoneController.UpdateAsync(token);
    }
}
