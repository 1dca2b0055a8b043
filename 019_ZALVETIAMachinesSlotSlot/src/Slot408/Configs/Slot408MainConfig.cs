namespace ZALVETIA.Machines.Slot.Slot.Slot408.Configs
{
    /// <summary>
    /// The machine's configs: its grid, five reels of three rows (the 243 ways its slot parameters
    /// count), its icons.
    /// </summary>
    public class Slot408MainConfig
    {
        public Slot408ParamsConfig ParamsConfig { get; } = new Slot408ParamsConfig();

        public Slot408IconsConfig Icons { get; } = new Slot408IconsConfig();
    }

    public class Slot408ParamsConfig
    {
        public int ReelCount { get; } = 5;

        public int LineCount { get; } = 3;
    }
}
