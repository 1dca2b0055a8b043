/*
 * Holds one IPopupSlotConfig for each of four popups: free-spin end, free-spin start, paytable and
 * slot start.
 */
namespace ReelsEngine.BaseGame.Config
{
	public interface IPopupsSlotConfig
	{
		IPopupSlotConfig EndOfFreeSpinConfig { get; }
		IPopupSlotConfig StartOfFreeSpinConfig { get; }
		IPopupSlotConfig PaytableConfig { get; }
		IPopupSlotConfig StartSlotConfig { get; }
	}
}
