using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models
{
	/// <summary>
	/// Binds the Java interface that IOneRewardResponseModel returns: the rewards of the app's
	/// levels.
	/// </summary>
	[Register("com/galsazo/one/reward/models/IAppRewardsModel", "", "")]
	public interface IAppRewardsModel : IJavaObject
	{
		long LevelUpStatusPoints { get; }
	}
}
