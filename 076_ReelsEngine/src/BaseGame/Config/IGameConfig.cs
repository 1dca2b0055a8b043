/*
 * Groups the game's configuration: static settings, anticipation, slot popups, and one spin config
 * each for regular spins, free spins and re-spins.
 */
namespace ReelsEngine.BaseGame.Config
{
	public interface IGameConfig
	{
		IStaticConfig StaticConfig { get; }
		IAnticipationConfig AnticipationConfig { get; }
		IPopupsSlotConfig PopupsSlotConfig { get; }
		ISpinConfig RegularSpinConfig { get; }
		ISpinConfig FreeSpinConfig { get; }
		ISpinConfig ReSpinConfig { get; }
	}
}
