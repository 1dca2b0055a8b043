/*
 * Wraps the machine's default reel sound model and overrides two sounds: the progressive reel-stop
 * sound and per-reel anticipation sounds. The stop, start-spin, win and acceleration sounds all
 * pass through to the wrapped model. The anticipation table maps an outer key to a reel-to-sound
 * dictionary.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    internal class Slot122AnticipatorsReelSoundModel : IReelSoundModel
    {
        /// <summary>
        /// The wrapped model that serves every sound this class does not override, including
        /// anticipation on reels that have no custom sound.
        /// </summary>
        protected readonly IReelSoundModel _defaultModel;

        private readonly Dictionary<int, Dictionary<int, ISoundPlayerWrapper>> _anticipators;

        private readonly ISoundPlayerWrapper _progressiveReelStopSound;

        public Slot122AnticipatorsReelSoundModel(IReelSoundModel defaultModel, Dictionary<int, Dictionary<int, ISoundPlayerWrapper>> anticipators, ISoundPlayerWrapper progressiveReelStopSound)
        {
            _defaultModel = defaultModel;
            _anticipators = anticipators;
            _progressiveReelStopSound = progressiveReelStopSound;
        }

        public ISoundPlayerWrapper GetProgressiveReelStopSound()
        {
            return _progressiveReelStopSound;
        }

        public ISoundPlayerWrapper GetStopReelSound()
        {
            return _defaultModel.GetStopReelSound();
        }

        public virtual ISoundPlayerWrapper GetStartSpinSound()
        {
            return _defaultModel.GetStartSpinSound();
        }

        public ISoundPlayerWrapper GetWinSound()
        {
            return _defaultModel.GetWinSound();
        }

        /// <summary>
        /// Only the inner dictionary under outer key 1 is read, whatever icon triggered
        /// anticipation. For example, with anticipator 0 and reel 3 in that dictionary, the custom
        /// sound is returned; a negative anticipator or an unlisted reel uses the default model.
        /// </summary>
        public ISoundPlayerWrapper GetAnticipatorSound(int reel, int anticipator)
        {
            if (anticipator >= 0 && _anticipators[1].ContainsKey(reel))
            {
                return _anticipators[1][reel];
            }

            return _defaultModel.GetAnticipatorSound(reel, anticipator);
        }

        public ISoundPlayerWrapper GetReelAccelerationSound()
        {
            return _defaultModel.GetReelAccelerationSound();
        }
    }
}
