using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Model
{
    /// <summary>
    /// Slot384's start of game: 424's start model (the start answer is read as 424's) with the field, which its free
    /// spins' mode provider reads with the free spins left to play.
    /// </summary>
    public class Slot384MaasStartGameModel : Slot424MaasStartGameModel
    {
        public GameField GameField { get; set; }
    }
}
