/*
 * Read-only anticipation settings: a spin speed, several durations, per-reel icon sets held as
 * jagged int arrays, and minimum icon counts for a win.
 */
namespace ReelsEngine.BaseGame.Config
{
	public interface IAnticipationConfig
	{
		int AnticipatedSpinSpeed { get; }
		int AcceleratedDuration { get; }
		int[][] AnticipationReels { get; }
		int[] AnticipationIcons { get; }
		int[][] AdditionalAnticipationIcons { get; }
		int[] MinIconsForWin { get; }
		int ContinueDurationAnticipating { get; }
		int ContinueDurationNotAnticipating { get; }
	}
}
