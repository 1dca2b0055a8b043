using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Model
{
    /// <summary>
    /// Slot384's start of game as its free spins' mode provider reads it: the field and the free spins left to play.
    /// </summary>
    public class Slot384MaasStartGameModel
    {
        public GameField GameField { get; set; }
        public int TotalFreeSpinAmount { get; set; }
    }
}
