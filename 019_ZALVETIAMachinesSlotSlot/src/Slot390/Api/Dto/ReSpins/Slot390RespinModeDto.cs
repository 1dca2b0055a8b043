namespace ZALVETIA.Machines.Slot.Slot.Slot390.Api.Dto.ReSpins
{
    /// <summary>
    /// The re-spins' mode an answer names by its id.
    /// </summary>
    public class Slot390RespinModeDto
    {
        public int Id { get; set; }
    }
}
