using System.Globalization;

namespace Slots.Common.CoinsFormating
{
    /// <summary>
    /// The challenges' coins in full, with thousands separators ("1,500,000").
    /// </summary>
    public class NoShorteningCoinsFormatStrategyFactory : IChallengesCoinsFormatStrategyFactory
    {
        public string Format(double coins)
        {
            return coins.ToString("#,0", CultureInfo.InvariantCulture);
        }
    }
}
