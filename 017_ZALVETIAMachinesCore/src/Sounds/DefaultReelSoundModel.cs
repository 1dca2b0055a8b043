/*
 * Holds the sound nodes passed to the constructor and hands them out through the reel sound
 * interface. There is one node each for reel stop, spin start, win and acceleration, plus a list
 * of anticipation nodes indexed by reel.
 */
using Evtero.Scene.V3;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Core.Sounds
{
    public class DefaultReelSoundModel : IReelSoundModel
    {
        private SoundPlayerNode _stopReel;
        private SoundPlayerNode _startSpin;
        private SoundPlayerNode _win;
        private IList<SoundPlayerNode> _anticipators;
        private SoundPlayerNode _speedUp;

        public DefaultReelSoundModel(SoundPlayerNode stopReel, SoundPlayerNode startSpin, SoundPlayerNode win, IList<SoundPlayerNode> anticipators, SoundPlayerNode speedUp)
        {
            _stopReel = stopReel;
            _startSpin = startSpin;
            _win = win;
            _anticipators = anticipators;
            _speedUp = speedUp;
        }

        public SoundPlayerNode GetStopReelSound()
        {
            return _stopReel;
        }

        /// <summary>
        /// Start-spin and win are virtual, so a subclass can return different nodes; the other
        /// getters always return the constructor's nodes.
        /// </summary>
        public virtual SoundPlayerNode GetStartSpinSound()
        {
            return _startSpin;
        }

        public virtual SoundPlayerNode GetWinSound()
        {
            return _win;
        }

        /// <summary>
        /// Only the reel selects the node. A reel index at or beyond the list's count yields null;
        /// for example, reel 5 with four entries returns null.
        /// </summary>
        public SoundPlayerNode GetAnticipatorSound(int reel, int anticipator)
        {
            if (reel >= _anticipators.Count)
            {
                return null;
            }
            return _anticipators[reel];
        }

        public SoundPlayerNode GetReelAccelerationSound()
        {
            return _speedUp;
        }
    }
}
