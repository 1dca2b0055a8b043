namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    /// <summary>The video slot has started a spin.</summary>
    public class SpinStartedEvent
    {
    }

    /// <summary>The video slot's reels have stopped on a spin's result.</summary>
    public class SlotStoppedEvent
    {
    }

    /// <summary>The player has too few coins for the bet; the bet was lowered to what the coins allow.</summary>
    public class OutOfCoins
    {
    }

    /// <summary>The player pressed the spin at the most lines.</summary>
    public class MaxBetPressed
    {
    }

    /// <summary>An older video slot's free spins begin (true) or end (false).</summary>
    public class OldMachineFreeSpin
    {
        public bool IsStarted { get; }

        public OldMachineFreeSpin(bool isStarted)
        {
            IsStarted = isStarted;
        }
    }
}
