namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    /// <summary>
    /// The good fortune feature's events: its animation begins and ends.
    /// </summary>
    internal static class Slot147Events
    {
        public class GoodFortuneStart
        {
        }

        public class GoodFortuneEnd
        {
        }
    }
}
