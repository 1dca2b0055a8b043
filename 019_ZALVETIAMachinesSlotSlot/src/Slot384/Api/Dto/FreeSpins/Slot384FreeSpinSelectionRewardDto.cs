namespace ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.FreeSpins
{
    /// <summary>
    /// The free spins a chosen mode awards: the mode's id and the free spins won.
    /// </summary>
    public class Slot384FreeSpinSelectionRewardDto
    {
        public int FreeSpinsModeId { get; set; }
        public int FreeSpinsWon { get; set; }
    }
}
