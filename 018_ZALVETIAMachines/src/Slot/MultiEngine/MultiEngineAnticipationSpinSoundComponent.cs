using System;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The reels' sounds of a multi-engine slot whose engines share one set of sounds (107's builder
    /// gives it its count of regular sounds): a reel's anticipation plays the anticipation sound of its reel among the
    /// count the scene holds (the last of them past it), whichever engine the reel is on; the rest as
    /// <see cref="SpinSoundModelsComponent"/> finds them.
    /// </summary>
    public class MultiEngineAnticipationSpinSoundComponent : SpinSoundModelsComponent
    {
        private readonly int _regularSoundsCount;

        public MultiEngineAnticipationSpinSoundComponent(int regularSoundsCount)
        {
            _regularSoundsCount = regularSoundsCount;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            MachineEnvironment.RegularSpinSoundModel = new SharedAnticipationSounds(MachineEnvironment.RegularSpinSoundModel, _regularSoundsCount);
            MachineEnvironment.FreeSpinSoundModel = new SharedAnticipationSounds(MachineEnvironment.FreeSpinSoundModel, _regularSoundsCount);
        }

        private class SharedAnticipationSounds : IReelSoundModel
        {
            private readonly IReelSoundModel _sounds;
            private readonly int _count;

            public SharedAnticipationSounds(IReelSoundModel sounds, int count)
            {
                _sounds = sounds;
                _count = count;
            }

            public ISoundPlayerWrapper GetStopReelSound() => _sounds.GetStopReelSound();

            public ISoundPlayerWrapper GetStartSpinSound() => _sounds.GetStartSpinSound();

            public ISoundPlayerWrapper GetWinSound() => _sounds.GetWinSound();

            public ISoundPlayerWrapper GetAnticipatorSound(int reel, int anticipator) =>
                _sounds.GetAnticipatorSound(Math.Max(0, Math.Min(reel, _count - 1)), anticipator);

            public ISoundPlayerWrapper GetReelAccelerationSound() => _sounds.GetReelAccelerationSound();
        }
    }
}
