/*
 * Wraps an audio player under a scene root, exposing playback state, looping, play, stop and the
 * sound's name.
 */
using Evtero.AudioPlayers;
using Evtero.Components;

namespace ReelsEngine.V2ToV3Migration {
	public interface ISoundPlayerWrapper {
		bool IsPlaying { get; }
		bool Loop { get; set; }
		bool Play();
		void Stop();
		string GetSoundName();
		AbstractPlayer Player { get; }
		GameComponent Root { get; }
	}
}
