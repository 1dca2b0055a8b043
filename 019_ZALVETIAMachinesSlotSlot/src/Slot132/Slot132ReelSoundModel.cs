using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Slot.Slot102;
using ZALVETIA.Machines.Slot.Slot.Slot118;

namespace ZALVETIA.Machines.Slot.Slot.Slot132
{
    /// <summary>
    /// Machine 132's reels' sounds: the anticipation groups' sounds by reel, as 118's, and a reel's stop played by the
    /// sounds scene's own `stop_reel` (the name the common scene model reads) where the scene has one, else the wrapped
    /// model's.
    /// </summary>
    internal class Slot132ReelSoundModel : CustomAnticipatorsReelSoundModel, IReelSoundModel
    {
        private readonly ISoundPlayerWrapper _stopReelSound;

        public Slot132ReelSoundModel(IReelSoundModel defaultModel, List<Dictionary<int, ISoundPlayerWrapper>> anticipators,
            GameComponent soundsScene, SceneVersion sceneVersion)
            : base(defaultModel, anticipators)
        {
            _stopReelSound = Slot118ReelSoundModelComponent.FindSound(soundsScene, "stop_reel", sceneVersion);
        }

        ISoundPlayerWrapper IReelSoundModel.GetStopReelSound()
        {
            return _stopReelSound ?? _defaultModel.GetStopReelSound();
        }
    }
}
