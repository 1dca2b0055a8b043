namespace Evtero.Audio
{
	/// <summary> Interleaved integer PCM: samples a second, bits a sample, channels. </summary>
	public struct PcmFormat : System.IEquatable<PcmFormat>
	{
		public int SampleRate;
		public int Bits;
		public int Channels;

		public PcmFormat(int sampleRate, int bits, int channels)
		{
			SampleRate = sampleRate;
			Bits = bits;
			Channels = channels;
		}

		/// <summary> Bytes of one frame: one sample of every channel. </summary>
		public int BlockAlign => Channels * (Bits / 8);

		public int BytesPerSecond => SampleRate * BlockAlign;

		/// <summary> Bytes that hold duration seconds of this format, whole frames only. </summary>
		public static int SizeInBytes(PcmFormat format, float duration)
		{
			return (int)(format.SampleRate * duration) * format.BlockAlign;
		}

		public bool Equals(PcmFormat other)
		{
			return SampleRate == other.SampleRate && Bits == other.Bits && Channels == other.Channels;
		}

		public override bool Equals(object obj) => obj is PcmFormat other && Equals(other);

		public override int GetHashCode() => System.HashCode.Combine(SampleRate, Bits, Channels);

		public override string ToString()
		{
			return SampleRate + " Hz, " + Bits + " bit, " + Channels + " ch";
		}
	}
}
