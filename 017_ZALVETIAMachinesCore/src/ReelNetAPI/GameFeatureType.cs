namespace ZALVETIA.Machines.Core.ReelNetAPI
{
    /// <summary>
    /// The kind of value a game feature changes.
    /// </summary>
    public enum GameFeatureType
    {
        Undefined,
        Bet,
        Line,
        Multiplier,
    }
}
