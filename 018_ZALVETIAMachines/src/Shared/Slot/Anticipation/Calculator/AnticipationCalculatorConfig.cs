namespace ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator
{
    /// <summary>Where anticipation is reckoned: the reels it may happen on and the counts of anticipated icons that lead to it.</summary>
    public class AnticipationCalculatorConfig
    {
        public Range ReelIndexLimit { get; set; }

        public Range IconCountLimit { get; set; }
    }
}
