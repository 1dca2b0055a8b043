using Evtero.Utils;

namespace Evtero
{
	/// <summary>
	/// Unit conversions on plain numbers, callable as extensions.
	/// </summary>
	public static class NumericExtension
	{
		public static float DegreeToRadian(this float degrees) => MathHelper.ToRadians(degrees);
	}
}
