using System.Globalization;

namespace Evtero.Utils
{
	/// <summary>
	/// Number formats the text counters show.
	/// </summary>
	public static class TypeExtensions
	{
		/// <summary>
		/// Thousands split by commas, whatever the device's culture: 1234567 gives "1,234,567".
		/// </summary>
		public static string ToCommaSeparatedString(this long value) => value.ToString("#,0", CultureInfo.InvariantCulture);

		public static string ToCommaSeparatedString(this int value) => ((long)value).ToCommaSeparatedString();

		/// <summary>
		/// As for whole numbers, with at most two decimals: 1234.5 gives "1,234.5", 300 gives "300".
		/// </summary>
		public static string ToCommaSeparatedString(this double value) => value.ToString("#,0.##", CultureInfo.InvariantCulture);
	}
}
