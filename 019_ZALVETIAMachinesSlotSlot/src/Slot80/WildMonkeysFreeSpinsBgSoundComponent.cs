/*
 * Free-spins background sound component configured with the sound node, the default state and two
 * free-spin sound names; LowSound plays the low_sound state for the sound at the given index.
 */
using ZALVETIA.Machines.Slot.SlotCommon;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysFreeSpinsBgSoundComponent : AlternativeCustomFreeSpinsBgSoundComponent
    {
        private const string LOW_SOUND_STATE = "low_sound";

        public WildMonkeysFreeSpinsBgSoundComponent()
            : base("sound", "default", new[] {"reels_freespins", "reels_freespins_silly"})
        {
        }

        public void LowSound(int soundIndex = 0)
        {
            PlayFreeSpinsBgSound(LOW_SOUND_STATE, soundIndex);
        }
    }
}
