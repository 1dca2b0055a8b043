using System.Collections.Generic;

namespace Evtero.Audio
{
	/// <summary>
	/// What every audio device shares: the mastering voice and the list of live source voices
	/// (lock it to walk it), to which CreateSourceVoice adds and a voice's Dispose removes.
	/// </summary>
	public abstract class AbstractAudioDevice : Disposable, IAudioDevice
	{
		protected readonly List<AudioVoice> AllAudioVoices = new List<AudioVoice>();

		public abstract AudioDeviceInfo Info { get; }

		public MasteringVoice MasteringVoice { get; protected set; }

		/// <summary> A voice for the format, or null when the device cannot make one. </summary>
		public SourceVoice CreateSourceVoice(PcmFormat format)
		{
			SourceVoice voice = CreateSourceVoiceInternal(format);
			if (voice != null)
			{
				lock (AllAudioVoices)
				{
					AllAudioVoices.Add(voice);
				}
			}
			return voice;
		}

		protected abstract SourceVoice CreateSourceVoiceInternal(PcmFormat format);

		public abstract SubmixVoice CreateSubmixVoice();

		public abstract AudioBuffer CreateAudioBuffer(int size);

		/// <summary> Pauses every playing source voice. </summary>
		public virtual void Pause()
		{
			foreach (SourceVoice voice in SourceVoices())
			{
				voice.Pause();
			}
		}

		/// <summary> Resumes every paused source voice. </summary>
		public virtual void Resume()
		{
			foreach (SourceVoice voice in SourceVoices())
			{
				voice.Resume();
			}
		}

		internal void RemoveVoice(AudioVoice voice)
		{
			lock (AllAudioVoices)
			{
				AllAudioVoices.Remove(voice);
			}
		}

		private List<SourceVoice> SourceVoices()
		{
			var voices = new List<SourceVoice>();
			lock (AllAudioVoices)
			{
				foreach (AudioVoice voice in AllAudioVoices)
				{
					if (voice is SourceVoice source)
					{
						voices.Add(source);
					}
				}
			}
			return voices;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (SourceVoice voice in SourceVoices())
				{
					voice.Dispose();
				}
				MasteringVoice?.Dispose();
			}
		}
	}
}
