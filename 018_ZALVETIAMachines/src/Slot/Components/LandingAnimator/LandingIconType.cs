namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>The kinds of icons a slot animates as they land (the keys of its landing icons config).</summary>
    public enum LandingIconType
    {
        Normal,
        Wild,
        Scatter,
        Jackpot,
        Multiplier,
        Puck,
        Puck2,
        Puck3,
        Ram,
        Tail
    }
}
