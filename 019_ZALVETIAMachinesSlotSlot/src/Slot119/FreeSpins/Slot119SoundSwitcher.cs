using Evtero.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins
{
    /// <summary>
    /// The free spins' progressive's sounds in the slot's sounds' scene: a coin's take-off ("coin_fly_start") and the
    /// autospins' music ("autospin_music"), which a bonus stops and its end plays again (invented ids).
    /// </summary>
    public class Slot119SoundSwitcher
    {
        private readonly ISoundPlayerWrapper _coinFlyStartSound;
        private readonly ISoundPlayerWrapper _autoSpinMusic;

        public Slot119SoundSwitcher(GameComponent soundsScene)
        {
            _coinFlyStartSound = soundsScene.FindById<GameComponent>("coin_fly_start").ToSoundWrapper();
            _autoSpinMusic = soundsScene.FindById<GameComponent>("autospin_music").ToSoundWrapper();
        }

        public void PlayCoinFlyStartSound()
        {
            _coinFlyStartSound.Play();
        }

        public void PlayAutoSpinMusic()
        {
            _autoSpinMusic.Loop = true;
            _autoSpinMusic.Play();
        }

        public void StopAutoSpinMusic()
        {
            _autoSpinMusic.Stop();
        }
    }
}
