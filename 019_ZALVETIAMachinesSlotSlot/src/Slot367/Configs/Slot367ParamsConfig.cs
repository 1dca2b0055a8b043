namespace ZALVETIA.Machines.Slot.Slot.Slot367.Configs
{
    /// <summary>The board's size and the lines the bet is spread on.</summary>
    public class Slot367ParamsConfig
    {
        public int ReelCount { get; set; } = 5;

        public int LineCount { get; set; } = 3;

        public int LinesCount { get; set; } = 1;
    }
}
