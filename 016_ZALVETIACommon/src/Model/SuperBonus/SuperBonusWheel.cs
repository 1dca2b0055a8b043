namespace ZALVETIA.Common.Model.SuperBonus
{
    /// <summary>
    /// The largest wedges the super bonus wheel shows; the screen keeps it (no member is read yet).
    /// </summary>
    public class MaxWedgesData
    {
    }

    /// <summary>
    /// One sector of the super bonus wheel's reels, as the screen shows it (no member is read yet).
    /// </summary>
    public class ReelSector
    {
    }
}
