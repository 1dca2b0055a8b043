namespace Slots.Common.ExternalBonus
{
    /// <summary>
    /// The external bonus games a machine can start (the one its providers name).
    /// </summary>
    public enum ExternalBonusGameType
    {
        FiresMatch,
    }
}
