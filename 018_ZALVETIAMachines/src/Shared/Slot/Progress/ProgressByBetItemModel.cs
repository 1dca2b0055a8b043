namespace ZALVETIA.Machines.Shared.Slot.Progress
{
    /// <summary>
    /// One bet's progress: the bet's value, the progress made and the bar's size.
    /// </summary>
    public class ProgressByBetItemModel
    {
        public long BetValue { get; set; }

        public int Value { get; set; }

        public int Size { get; set; }
    }
}
