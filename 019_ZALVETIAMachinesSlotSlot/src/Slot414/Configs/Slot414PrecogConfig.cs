namespace ZALVETIA.Machines.Slot.Slot.Slot414.Configs
{
    /// <summary>
    /// The precog: its node and animations in the base game and free spins, played at the probability (percent) on
    /// a win above the bet times the multiplier.
    /// </summary>
    public class Slot414PrecogConfig
    {
        public string PrecogId { get; set; }

        public string PrecogBaseGameAnimId { get; set; }

        public string PrecogFreeSpinsAnimId { get; set; }

        public int Probability { get; set; }

        public int WinMultiplier { get; set; }
    }
}
