namespace ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator
{
    /// <summary>A range of whole numbers, both ends included.</summary>
    public class Range
    {
        public Range()
        {
        }

        public Range(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; set; }

        public int Max { get; set; }
    }
}
