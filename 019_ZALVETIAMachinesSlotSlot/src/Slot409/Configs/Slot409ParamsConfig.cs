namespace ZALVETIA.Machines.Slot.Slot.Slot409.Configs
{
    /// <summary>
    /// The base grid's size: five reels of three rows, as its slot parameters lay its engines out.
    /// </summary>
    public class Slot409ParamsConfig
    {
        public int ReelCount { get; } = 5;

        public int LineCount { get; } = 3;
    }
}
