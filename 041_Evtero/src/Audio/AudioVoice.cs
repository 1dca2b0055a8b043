using System;

namespace Evtero.Audio
{
	/// <summary>
	/// A node of the voice graph with a volume: source voices feed submix voices, which feed the
	/// device's mastering voice. Setting Volume tells the implementation and then VolumeChanged.
	/// </summary>
	public abstract class AudioVoice : AudioObject
	{
		private float _volume = 1.0f;

		protected AudioVoice(IAudioDevice audioDevice) : base(audioDevice)
		{
		}

		public float Volume
		{
			get { return _volume; }
			set
			{
				if (_volume != value)
				{
					_volume = value;
					SetVolume(value);
					VolumeChanged?.Invoke(value);
				}
			}
		}

		public event Action<float> VolumeChanged;

		protected abstract void SetVolume(float volume);

		protected override void Dispose(bool disposing)
		{
		}
	}

	/// <summary> Groups source voices (a category: music, effects, ...) under one volume. </summary>
	public abstract class SubmixVoice : AudioVoice
	{
		protected SubmixVoice(IAudioDevice audioDevice) : base(audioDevice)
		{
		}
	}

	/// <summary> The device's output: its volume scales everything the device plays. </summary>
	public abstract class MasteringVoice : AudioVoice
	{
		protected MasteringVoice(IAudioDevice audioDevice) : base(audioDevice)
		{
		}
	}
}
