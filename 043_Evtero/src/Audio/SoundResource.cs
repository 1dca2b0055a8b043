namespace Evtero.Audio
{
	/// <summary>
	/// A whole sound decoded to PCM and uploaded to one buffer of an audio device; players queue
	/// that buffer on their voices. Disposing the resource frees the buffer.
	/// </summary>
	public class SoundResource : DisposableResource
	{
		public readonly IAudioDevice AudioDevice;
		public readonly PcmFormat Format;
		public readonly AudioBuffer Buffer;

		public SoundResource(IAudioDevice audioDevice, PcmFormat format, AudioBuffer buffer)
		{
			AudioDevice = audioDevice;
			Format = format;
			Buffer = buffer;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Buffer?.Dispose();
			base.Dispose(disposing);
		}
	}
}
