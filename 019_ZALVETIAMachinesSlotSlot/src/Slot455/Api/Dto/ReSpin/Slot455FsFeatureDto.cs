namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin
{
    /// <summary>
    /// The free spins the re-spins gather: their count and multiplier, the scatter icons' values
    /// included.
    /// </summary>
    public class Slot455FsFeatureDto
    {
        public int FsAmount { get; set; }

        public int Multiplier { get; set; }
    }
}
