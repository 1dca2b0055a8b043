using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.SectorHandlers
{
    /// <summary>A feature's sector: the wheel shows the feature won; the feature's spins come with the answer's next route.</summary>
    public class Slot369WheelSectorFeatureHandler : ISlot369WheelSectorHandler
    {
        private readonly Slot369WheelControllerFacade _wheelController;

        public string SectorType { get; }

        public Slot369WheelSectorFeatureHandler(string sectorType, Slot369WheelControllerFacade wheelController)
        {
            SectorType = sectorType;
            _wheelController = wheelController;
        }

        public Task HandleAsync(Slot369WheelDto wheel, CancellationToken token) => _wheelController.ShowSectorWinAsync(SectorType, token);
    }
}
