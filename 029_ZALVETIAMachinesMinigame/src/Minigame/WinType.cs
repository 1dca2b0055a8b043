namespace ZALVETIA.Machines.Minigame.Minigame
{
    /// <summary>
    /// The kind of prize MiniGame213 shows on an item (its winType value): the lion's coins, a free prize or the
    /// progressive (the numbers are invented).
    /// </summary>
    public enum WinType
    {
        Coins,
        Free,
        Progressive
    }
}
