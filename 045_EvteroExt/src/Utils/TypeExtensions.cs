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
	}
}
