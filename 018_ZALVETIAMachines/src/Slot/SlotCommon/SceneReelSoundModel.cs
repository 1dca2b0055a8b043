using System.Collections.Generic;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils.Machines;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The reels' sounds of the machines played on the game state machine (the core's sound model, which their modules
    /// name RegularSounds and FreeSpinsSounds): a spin's start, a reel's stop, the win, a reel's anticipation and its
    /// speed-up, found in the slot's sounds scene once it is loaded by the names SpinSoundModelsComponent reads (the free
    /// spins' own, "fs_" before the name, where the scene has them); none where the scene has neither.
    /// </summary>
    public class SceneReelSoundModel : IReelSoundModel
    {
        private readonly ISlotSceneProvider _sceneProvider;
        private readonly string _prefix;
        private readonly Dictionary<string, SoundPlayerNode> _sounds = new Dictionary<string, SoundPlayerNode>();

        public SceneReelSoundModel(ISlotSceneProvider sceneProvider, string prefix)
        {
            _sceneProvider = sceneProvider;
            _prefix = prefix;
        }

        public SoundPlayerNode GetStopReelSound() => Find("stop_reel");

        public SoundPlayerNode GetStartSpinSound() => Find("start_spin");

        public SoundPlayerNode GetWinSound() => Find("win");

        public SoundPlayerNode GetAnticipatorSound(int reel, int anticipator) => Find("anticipation_" + reel);

        public SoundPlayerNode GetReelAccelerationSound() => Find("speed_up");

        private SoundPlayerNode Find(string name)
        {
            if (!_sounds.TryGetValue(name, out var sound))
            {
                var scene = _sceneProvider.SoundScene;
                sound = (scene?.FindById<AbstractNode>(_prefix + name) ?? scene?.FindById<AbstractNode>(name)).GetSound();
                if (scene != null)
                    _sounds[name] = sound;
            }

            return sound;
        }
    }
}
