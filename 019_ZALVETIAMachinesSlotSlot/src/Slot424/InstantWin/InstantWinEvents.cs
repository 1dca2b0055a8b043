namespace ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin
{
    /// <summary>The instant win's start and end, which its worker sends around its play (the fast spin button hears them).</summary>
    public static class InstantWinEvents
    {
        public class Triggered
        {
        }

        public class Finished
        {
        }
    }
}
