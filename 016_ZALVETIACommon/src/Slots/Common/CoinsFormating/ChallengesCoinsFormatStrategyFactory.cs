using Slots.Common.Utils;

namespace Slots.Common.CoinsFormating
{
    /// <summary>
    /// The challenges' coins in short form: up to four digits in full, larger amounts in
    /// thousands with their letter ("12.3K", "1.5M").
    /// </summary>
    public class ChallengesCoinsFormatStrategyFactory : IChallengesCoinsFormatStrategyFactory
    {
        public string Format(double coins)
        {
            return coins.ToShortenedString();
        }
    }
}
