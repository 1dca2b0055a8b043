using System;

namespace Evtero.Audio
{
	/// <summary>
	/// The game's audio services on its device: the source voices players borrow, and one submix
	/// voice a category. Disposing it disposes what it made, not the device.
	/// </summary>
	public class AudioSupport : IDisposable
	{
		public readonly IAudioDevice AudioDevice;
		public readonly VoiceManager VoiceManager;
		public readonly SubmixVoiceManager SubmixVoiceManager;

		public AudioSupport(IAudioDevice audioDevice)
		{
			AudioDevice = audioDevice;
			VoiceManager = new VoiceManager(audioDevice);
			SubmixVoiceManager = new SubmixVoiceManager(audioDevice);
		}

		public void Dispose()
		{
			VoiceManager.Dispose();
			SubmixVoiceManager.Dispose();
		}
	}
}
