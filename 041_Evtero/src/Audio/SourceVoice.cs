using System;

namespace Evtero.Audio
{
	/// <summary>
	/// Plays queued PCM buffers of one format through its output submix voice. BufferEnd is raised
	/// (on the device's thread) as each queued buffer finishes. Stop drops whatever is queued.
	/// </summary>
	public abstract class SourceVoice : AudioVoice
	{
		public readonly PcmFormat Format;
		private SubmixVoice _outputVoice;

		protected SourceVoice(IAudioDevice audioDevice, PcmFormat format) : base(audioDevice)
		{
			Format = format;
			State = SourceVoiceState.Stopped;
		}

		public SourceVoiceState State { get; private set; }

		public event Action<SourceVoice> BufferEnd;

		/// <summary> The submix this voice plays into; null plays straight to the mastering voice. </summary>
		public SubmixVoice OutputVoice
		{
			get { return _outputVoice; }
			set
			{
				if (_outputVoice != value)
				{
					SubmixVoice old = _outputVoice;
					_outputVoice = value;
					SetOutputVoice(old, value);
				}
			}
		}

		public void EnqueueBuffer(AudioBuffer buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException(nameof(buffer));
			}
			DoEnqueBuffer(buffer);
		}

		public void Play()
		{
			if (State == SourceVoiceState.Stopped)
			{
				State = SourceVoiceState.Played;
				DoPlay();
			}
			else if (State == SourceVoiceState.Paused)
			{
				Resume();
			}
		}

		public void Pause()
		{
			if (State == SourceVoiceState.Played)
			{
				State = SourceVoiceState.Paused;
				DoPause();
			}
		}

		public void Resume()
		{
			if (State == SourceVoiceState.Paused)
			{
				State = SourceVoiceState.Played;
				DoResume();
			}
		}

		public void Stop()
		{
			if (State != SourceVoiceState.Stopped)
			{
				State = SourceVoiceState.Stopped;
				DoStop();
			}
		}

		/// <summary> Implementations call this when a queued buffer has been played out. </summary>
		protected void DoBufferEnd()
		{
			BufferEnd?.Invoke(this);
		}

		protected abstract void DoEnqueBuffer(AudioBuffer buffer);

		protected abstract void DoPlay();

		protected abstract void DoPause();

		protected abstract void DoResume();

		protected abstract void DoStop();

		protected abstract void SetOutputVoice(SubmixVoice oldVoice, SubmixVoice newVoice);

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stop();
				(AudioDevice as AbstractAudioDevice)?.RemoveVoice(this);
			}
		}
	}
}
