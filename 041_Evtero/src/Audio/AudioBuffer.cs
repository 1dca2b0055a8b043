using System;

namespace Evtero.Audio
{
	/// <summary>
	/// A block of PCM data a source voice plays. The device makes it with a capacity; SetData
	/// fills it, with no more than that capacity.
	/// </summary>
	public abstract class AudioBuffer : Disposable
	{
		public readonly int Size;

		protected AudioBuffer(int size)
		{
			Size = size;
		}

		/// <summary> The format of the data last set. </summary>
		public PcmFormat Format { get; private set; }

		public void SetData(PcmFormat format, byte[] data, int dataSize)
		{
			if (dataSize < 0 || dataSize > Size || dataSize > data.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(dataSize), dataSize, "The buffer holds " + Size + " bytes.");
			}
			Format = format;
			SetDataInternal(format, data, dataSize);
		}

		public void SetData(PcmFormat format, byte[] data)
		{
			SetData(format, data, data.Length);
		}

		protected abstract void SetDataInternal(PcmFormat format, byte[] data, int dataSize);

		protected override void Dispose(bool disposing)
		{
		}
	}
}
