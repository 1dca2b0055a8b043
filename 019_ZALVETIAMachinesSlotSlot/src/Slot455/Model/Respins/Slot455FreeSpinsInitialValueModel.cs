namespace ZALVETIA.Machines.Slot.Slot.Slot455.Model.Respins
{
    /// <summary>
    /// The free spins' count and multiplier the re-spins started from, before the scatter icons
    /// added theirs.
    /// </summary>
    public class Slot455FreeSpinsInitialValueModel
    {
        public int InitialFsAmount { get; set; }

        public int InitialMultiplier { get; set; }
    }
}
