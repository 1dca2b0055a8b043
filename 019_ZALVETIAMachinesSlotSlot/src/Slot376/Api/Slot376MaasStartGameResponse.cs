using ZALVETIA.Machines.Shared.Maas.Api.Dto.Progression;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Api
{
    /// <summary>Slot376's start answer: 424's with the progress of the bets under way (its field's name invented).</summary>
    public class Slot376MaasStartGameResponse : Slot424MaasStartGameResponse
    {
        public ProgressStateDto Progressions { get; set; }
    }
}
