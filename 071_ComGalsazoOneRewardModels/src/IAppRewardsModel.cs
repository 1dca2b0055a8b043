using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models
{
	/// <summary>
	/// Binds the Java interface that IOneRewardResponseModel returns; nothing calls its members.
	/// </summary>
	[Register("com/galsazo/one/reward/models/IAppRewardsModel", "", "")]
	public interface IAppRewardsModel : IJavaObject
	{
	}
}
