/*
 * Identifies the current free-spins mode by a numeric id in all four responses.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins
{
    public class Slot421FreeSpinsModeDto
    {
        public int ModeId { get; set; }
    }
}
