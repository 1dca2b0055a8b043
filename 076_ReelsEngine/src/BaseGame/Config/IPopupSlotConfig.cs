/*
 * Display settings for one popup: a fade value and three behavior flags.
 */
namespace ReelsEngine.BaseGame.Config
{
	public interface IPopupSlotConfig
	{
		float Fade { get; }
		bool NeedSendCloseEvent { get; }
		bool NeedCenterOverSlot { get; }
		bool NeedCenterVertical { get; }
	}
}
