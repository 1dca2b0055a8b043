namespace Slots.Common.CoinsFormating
{
    /// <summary>
    /// Formats the coin amounts the challenges show (a challenge's reward, a mission's coins).
    /// </summary>
    public interface IChallengesCoinsFormatStrategyFactory
    {
        string Format(double coins);
    }
}
