/*
 * Supplies sound players for reel stop, spin start, wins and acceleration, and one for each reel
 * and anticipator pair.
 */
using ReelsEngine.V2ToV3Migration;

namespace ReelsEngine
{
	public interface IReelSoundModel
	{
		ISoundPlayerWrapper GetStopReelSound();
		ISoundPlayerWrapper GetStartSpinSound();
		ISoundPlayerWrapper GetWinSound();
		ISoundPlayerWrapper GetAnticipatorSound(int reel, int anticipator);
		ISoundPlayerWrapper GetReelAccelerationSound();
	}
}
