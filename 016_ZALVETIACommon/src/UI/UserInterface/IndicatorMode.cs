namespace ZALVETIA.Common.UI.UserInterface
{
    /// <summary>
    /// How a challenge's indicator shows, by the numbers its screens give the modes.
    /// </summary>
    public enum IndicatorMode
    {
    }
}
