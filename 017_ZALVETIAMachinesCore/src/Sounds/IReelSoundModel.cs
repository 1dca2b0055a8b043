/*
 * Hands out sound player nodes for reel stop, spin start, win, reel acceleration and, per reel and
 * anticipator, anticipation.
 */
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Core.Sounds
{
    public interface IReelSoundModel
    {
        SoundPlayerNode GetStopReelSound();

        SoundPlayerNode GetStartSpinSound();

        SoundPlayerNode GetWinSound();

        SoundPlayerNode GetAnticipatorSound(int reel, int anticipator);

        SoundPlayerNode GetReelAccelerationSound();
    }
}
