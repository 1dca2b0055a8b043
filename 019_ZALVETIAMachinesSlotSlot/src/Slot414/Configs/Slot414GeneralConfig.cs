namespace ZALVETIA.Machines.Slot.Slot.Slot414.Configs
{
    /// <summary>The re-spins' timings (milliseconds), the counter's offset and the jackpot's multiplier.</summary>
    public class Slot414GeneralConfig
    {
        public int DelayPerReelStop { get; set; }

        /// <summary>Taken from the re-spins left the answer gives, for the counter shown.</summary>
        public int CounterOffset { get; set; }

        public int WinFooterAnimationDuration { get; set; }

        public int FooterUpdateDelay { get; set; }

        public int FooterAnimDelay { get; set; }

        public int EndFlowDelay { get; set; }

        public int PopupDelay { get; set; }

        public int StepFlowDelay { get; set; }

        public int JackpotMultiplier { get; set; }
    }
}
