namespace ZALVETIA.Machines.Slot.ScatterGameSelector
{
    /// <summary>What the player won by a scatter selection.</summary>
    public enum FeaturedType
    {
        None,
        Coins,
        Bonus,
        FreeSpins,
        Respins,
        BaseGame,

        // The names other versions of the popups use.
        FreeSpin = FreeSpins,
        ReSpin = Respins
    }
}
