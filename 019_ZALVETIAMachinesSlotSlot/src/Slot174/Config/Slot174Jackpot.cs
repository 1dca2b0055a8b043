
namespace ZALVETIA.Machines.Slot.Slot.Slot174.Config
{
    /// <summary>
    /// All three wild ids here are registered as wild icons in Slot174SlotParams.
    /// </summary>
    internal class Slot174Jackpot
    {
        public int ProgressiveReplaceIconId { get; set; }

        public int WildIconId { get; set; }

        public int WildProgressiveIconId { get; set; }

        public int WildProgressiveFakeIconId { get; set; }
    }
}
