namespace ZALVETIA.Machines.Slot.Slot.Slot205
{
    /// <summary>Machine 205's own events.</summary>
    public static class Slot205Events
    {
        /// <summary>The next spin's first reel is held back longer (its regular, free and scatter spins' stops hear it).</summary>
        public class LongSpinRequested
        {
        }

        /// <summary>A feature's animation plays as the spin starts: the footer stays busy until the reels stop.</summary>
        public class AnimationOnSpinStarted
        {
        }
    }
}
