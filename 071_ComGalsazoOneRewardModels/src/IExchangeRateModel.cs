using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models
{
	/// <summary>
	/// Binds the Java interface that IOneRewardResponseModel returns: the points and reward
	/// credits that a purchase's amount earns.
	/// </summary>
	[Register("com/galsazo/one/reward/models/IExchangeRateModel", "", "")]
	public interface IExchangeRateModel : IJavaObject
	{
		int GetStatusPointsForAmount(float amount);

		int GetRewardCreditsForAmount(float amount);
	}
}
