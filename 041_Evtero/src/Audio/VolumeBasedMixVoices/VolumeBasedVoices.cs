namespace Evtero.Audio.VolumeBasedMixVoices
{
	/// <summary>
	/// For devices whose players only have a volume, not a voice graph: a source voice plays at
	/// its own volume times its submix's, and follows the submix's changes. The mastering volume
	/// is applied by the device.
	/// </summary>
	public abstract class VolumeBasedSourceVoice : SourceVoice
	{
		protected VolumeBasedSourceVoice(IAudioDevice audioDevice, PcmFormat format) : base(audioDevice, format)
		{
		}

		/// <summary> This voice's volume times its submix's. </summary>
		public float EffectiveVolume => Volume * (OutputVoice?.Volume ?? 1.0f);

		protected override void SetVolume(float volume)
		{
			SetVolumeToSource(EffectiveVolume);
		}

		protected override void SetOutputVoice(SubmixVoice oldVoice, SubmixVoice newVoice)
		{
			if (oldVoice != null)
			{
				oldVoice.VolumeChanged -= OnSubmixVolumeChanged;
			}
			if (newVoice != null)
			{
				newVoice.VolumeChanged += OnSubmixVolumeChanged;
			}
			SetVolumeToSource(EffectiveVolume);
		}

		private void OnSubmixVolumeChanged(float volume)
		{
			SetVolumeToSource(EffectiveVolume);
		}

		/// <summary> Gives the player the volume it should play at. </summary>
		protected abstract void SetVolumeToSource(float volume);

		protected override void Dispose(bool disposing)
		{
			if (disposing && OutputVoice != null)
			{
				OutputVoice.VolumeChanged -= OnSubmixVolumeChanged;
			}
			base.Dispose(disposing);
		}
	}

	/// <summary> A submix that is only a volume its source voices follow. </summary>
	public class VolumeBasedSubmixVoice : SubmixVoice
	{
		public VolumeBasedSubmixVoice(IAudioDevice audioDevice) : base(audioDevice)
		{
		}

		protected override void SetVolume(float volume)
		{
		}
	}

	/// <summary> A mastering voice that is only a volume the device applies to every player. </summary>
	public class VolumeBasedMasteringVoice : MasteringVoice
	{
		public VolumeBasedMasteringVoice(IAudioDevice audioDevice) : base(audioDevice)
		{
		}

		protected override void SetVolume(float volume)
		{
		}
	}
}
