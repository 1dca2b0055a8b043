namespace ZALVETIA.Machines.Shared.Slot.Precog
{
    /// <summary>
    /// A machine's precog settings (its config's "PrecogConfig" section).
    /// </summary>
    public interface IPrecogConfig
    {
        /// <summary>The precog's node in the slot's scene.</summary>
        string PrecogId { get; }

        /// <summary>The node's state the precog plays.</summary>
        string AnimationState { get; }

        /// <summary>The precog plays on a win above the bet times this.</summary>
        int WinMultiplier { get; }
    }
}
